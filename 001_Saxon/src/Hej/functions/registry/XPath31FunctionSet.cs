namespace Saxon.Hej.functions.registry
{
    using Saxon.Ejava.util.function;
    using Saxon.Hej.functions;
    using Saxon.Hej.om;
    using Saxon.Hej.type;
    using Saxon.Hej.type.gnode;
    using Saxon.Hej.value;

    /// <summary>
    /// The functions of the XPath 3.1 function library in the fn: namespace. One shared instance,
    /// built once; later sets import it and add or replace entries.
    /// </summary>
    public class XPath31FunctionSet : BuiltInFunctionSet
    {
        private static readonly XPath31FunctionSet THE_INSTANCE = new XPath31FunctionSet();

        public static XPath31FunctionSet getInstance() => THE_INSTANCE;

        private XPath31FunctionSet()
        {
            init();
        }

        private void init()
        {
            // == strings, regular expressions, QNames, URIs, booleans ==
            registerStringFunctions();

            // == numbers, aggregates, dates, times, durations, formatting ==

            // == nodes, documents, resources, context, diagnostics ==
            ItemType node = type.gnode.AnyXNodeType.getInstance();
            // Each accessor has an arity-0 form that applies it to the context item.
            void accessor(string name, System.Func<SystemFunction> f, ItemType result, int card, ItemType argType, int usage, om.Sequence ifEmpty)
            {
                register(name, 0, e => e.populate(() => new ContextItemAccessorFunction(), result, card, CITEM | LATE));
                register(name, 1, e => e.populate(() => f(), result, card, 0).arg(0, argType, OPT | usage, ifEmpty));
            }
            accessor("name", () => new Name_1(), BuiltInAtomicType.STRING, ONE, node, INS, StringValue.EMPTY_STRING);
            accessor("local-name", () => new LocalName_1(), BuiltInAtomicType.STRING, ONE, node, INS, StringValue.EMPTY_STRING);
            accessor("namespace-uri", () => new NamespaceUri_1(), BuiltInAtomicType.ANY_URI, ONE, node, INS, new AnyURIValue(""));
            accessor("node-name", () => new NodeName_1(), BuiltInAtomicType.QNAME, OPT, node, INS, EMPTY);
            accessor("nilled", () => new Nilled_1(), BuiltInAtomicType.BOOLEAN, OPT, node, INS, EMPTY);
            accessor("base-uri", () => new BaseUri_1(), BuiltInAtomicType.ANY_URI, OPT, node, INS, EMPTY);
            accessor("document-uri", () => new DocumentUri_1(), BuiltInAtomicType.ANY_URI, OPT, node, INS, EMPTY);
            accessor("root", () => new Root_1(), node, OPT, node, NAV, EMPTY);
            accessor("path", () => new PathFn(), BuiltInAtomicType.STRING, OPT, node, NAV, EMPTY);
            accessor("has-children", () => new HasChildren_1(), BuiltInAtomicType.BOOLEAN, ONE, node, INS, BooleanValue.FALSE);
            accessor("generate-id", () => new GenerateId_1(), BuiltInAtomicType.STRING, ONE, node, INS, StringValue.EMPTY_STRING);
            accessor("string", () => new String_1(), BuiltInAtomicType.STRING, ONE, Type.ITEM_TYPE, ABS, StringValue.EMPTY_STRING);
            register("data", 0, e => e.populate(() => new ContextItemAccessorFunction(), BuiltInAtomicType.ANY_ATOMIC, STAR, CITEM | LATE));
            register("data", 1, e => e.populate(() => new Data_1(), BuiltInAtomicType.ANY_ATOMIC, STAR, 0)
                .arg(0, Type.ITEM_TYPE, STAR | ABS, EMPTY));
            register("innermost", 1, e => e.populate(() => new Innermost(), node, STAR, 0)
                .arg(0, node, STAR | NAV, EMPTY));
            register("outermost", 1, e => e.populate(() => new Outermost(), node, STAR, 0)
                .arg(0, node, STAR | TRA, EMPTY));
            // Without the node argument, lang, id, idref and element-with-id apply to the context node.
            register("lang", 1, 2, e => e.populate(() => new Lang(), BuiltInAtomicType.BOOLEAN, ONE, e.arity == 1 ? CITEM | LATE : 0)
                .arg(0, BuiltInAtomicType.STRING, OPT, null)
                .arg(1, node, ONE | INS, null));
            register("id", 1, 2, e => e.populate(() => new Id(), type.gnode.NodeKindType.ELEMENT, STAR, e.arity == 1 ? CITEM | LATE : 0)
                .arg(0, BuiltInAtomicType.STRING, STAR, EMPTY)
                .arg(1, node, ONE | NAV, null));
            register("element-with-id", 1, 2, e => e.populate(() => new ElementWithId(), type.gnode.NodeKindType.ELEMENT, STAR, e.arity == 1 ? CITEM | LATE : 0)
                .arg(0, BuiltInAtomicType.STRING, STAR, EMPTY)
                .arg(1, node, ONE | NAV, null));
            register("idref", 1, 2, e => e.populate(() => new Idref(), node, STAR, e.arity == 1 ? CITEM | LATE : 0)
                .arg(0, BuiltInAtomicType.STRING, STAR, EMPTY)
                .arg(1, node, ONE | NAV, null));
            register("position", 0, e => e.populate(() => new PositionAndLast.Position(), BuiltInAtomicType.INTEGER, ONE, POSN | LATE));
            register("last", 0, e => e.populate(() => new PositionAndLast.Last(), BuiltInAtomicType.INTEGER, ONE, LAST | LATE));
            register("doc", 1, e => e.populate(() => new Doc(), type.gnode.NodeKindType.DOCUMENT, OPT, LATE)
                .arg(0, BuiltInAtomicType.STRING, OPT, EMPTY));
            register("doc-available", 1, e => e.populate(() => new DocAvailable(), BuiltInAtomicType.BOOLEAN, ONE, LATE)
                .arg(0, BuiltInAtomicType.STRING, OPT, BooleanValue.FALSE));
            register("collection", 0, 1, e => e.populate(() => new CollectionFn(), Type.ITEM_TYPE, STAR, LATE)
                .arg(0, BuiltInAtomicType.STRING, OPT, null));
            register("uri-collection", 0, 1, e => e.populate(() => new UriCollection(), BuiltInAtomicType.ANY_URI, STAR, LATE)
                .arg(0, BuiltInAtomicType.STRING, OPT, null));
            register("unparsed-text", 1, 2, e => e.populate(() => new UnparsedText(), BuiltInAtomicType.STRING, OPT, LATE)
                .arg(0, BuiltInAtomicType.STRING, OPT, EMPTY)
                .arg(1, BuiltInAtomicType.STRING, ONE, null));
            register("unparsed-text-lines", 1, 2, e => e.populate(() => new UnparsedTextLines(), BuiltInAtomicType.STRING, STAR, LATE)
                .arg(0, BuiltInAtomicType.STRING, OPT, EMPTY)
                .arg(1, BuiltInAtomicType.STRING, ONE, null));
            register("unparsed-text-available", 1, 2, e => e.populate(() => new UnparsedTextAvailable(), BuiltInAtomicType.BOOLEAN, ONE, LATE)
                .arg(0, BuiltInAtomicType.STRING, OPT, BooleanValue.FALSE)
                .arg(1, BuiltInAtomicType.STRING, ONE, null));
            register("environment-variable", 1, e => e.populate(() => new EnvironmentVariable(), BuiltInAtomicType.STRING, OPT, LATE)
                .arg(0, BuiltInAtomicType.STRING, ONE, null));
            register("available-environment-variables", 0, e => e.populate(() => new AvailableEnvironmentVariables(), BuiltInAtomicType.STRING, STAR, LATE));
            register("parse-xml", 1, e => e.populate(() => new ParseXml(), new type.gnode.DocumentNodeType(type.gnode.NodeKindType.ELEMENT), OPT, LATE)
                .arg(0, BuiltInAtomicType.STRING, OPT, EMPTY));
            register("parse-xml-fragment", 1, e => e.populate(() => new ParseXmlFragment(), type.gnode.NodeKindType.DOCUMENT, OPT, LATE)
                .arg(0, BuiltInAtomicType.STRING, OPT, EMPTY));
            register("serialize", 1, 2, e => e.populate(() => new Serialize(), BuiltInAtomicType.STRING, ONE, 0)
                .arg(0, Type.ITEM_TYPE, STAR, null)
                .arg(1, Type.ITEM_TYPE, OPT, null));
            register("deep-equal", 2, e => e.populate(() => new DeepEqual(), BuiltInAtomicType.BOOLEAN, ONE, 0)
                .arg(0, Type.ITEM_TYPE, STAR | ABS, null)
                .arg(1, Type.ITEM_TYPE, STAR | ABS, null));
            register("deep-equal", 3, e => e.populate(() => new CollatingFunctionFree(), BuiltInAtomicType.BOOLEAN, ONE, 0)
                .arg(0, Type.ITEM_TYPE, STAR | ABS, null)
                .arg(1, Type.ITEM_TYPE, STAR | ABS, null)
                .arg(2, BuiltInAtomicType.STRING, ONE, null));
            register("error", 0, 3, e => e.populate(() => new Error(), Type.ITEM_TYPE, STAR, LATE)
                .arg(0, BuiltInAtomicType.QNAME, OPT, null)
                .arg(1, BuiltInAtomicType.STRING, ONE, null)
                .arg(2, Type.ITEM_TYPE, STAR, null));
            register("trace", 1, 2, e => e.populate(() => new Trace(), Type.ITEM_TYPE, STAR, LATE)
                .arg(0, Type.ITEM_TYPE, STAR | TRA, null)
                .arg(1, BuiltInAtomicType.STRING, ONE, null));

            // == higher-order functions, maps, arrays, JSON ==

            // == sequences ==
        }

        /// <summary>fn: functions on strings, regular expressions, QNames and URIs, and the boolean functions.</summary>
        private void registerStringFunctions()
        {
            BuiltInAtomicType str = BuiltInAtomicType.STRING;
            Sequence emptyString = StringValue.EMPTY_STRING;
            register("string-length", 0, e => e.populate(() => new StringLength_0(), BuiltInAtomicType.INTEGER, ONE, CITEM | LATE));
            register("normalize-space", 0, e => e.populate(() => new NormalizeSpace_0(), str, ONE, CITEM | LATE));
            register("string-length", 1, e => e.populate(() => new StringLength_1(), BuiltInAtomicType.INTEGER, ONE, 0)
                .arg(0, str, OPT, null));
            register("substring", 2, 3, e => e.populate(() => new Substring(), str, ONE, 0)
                .arg(0, str, OPT, emptyString).arg(1, BuiltInAtomicType.DOUBLE, ONE, null).arg(2, BuiltInAtomicType.DOUBLE, ONE, null));
            registerCollating("contains", () => new Contains(), BuiltInAtomicType.BOOLEAN, BooleanValue.TRUE);
            registerCollating("starts-with", () => new StartsWith(), BuiltInAtomicType.BOOLEAN, BooleanValue.TRUE);
            registerCollating("ends-with", () => new EndsWith(), BuiltInAtomicType.BOOLEAN, BooleanValue.TRUE);
            registerCollating("substring-before", () => new SubstringBefore(), str, null);
            registerCollating("substring-after", () => new SubstringAfter(), str, null);
            register("compare", 2, e => e.populate(() => new Compare(), BuiltInAtomicType.INTEGER, OPT, 0)
                .arg(0, str, OPT, EMPTY).arg(1, str, OPT, EMPTY));
            register("compare", 3, e => e.populate(() => new CollatingFunctionFree(), BuiltInAtomicType.INTEGER, OPT, 0)
                .arg(0, str, OPT, EMPTY).arg(1, str, OPT, EMPTY).arg(2, str, ONE, null));
            register("collation-key", 1, e => e.populate(() => new CollationKeyFn(), BuiltInAtomicType.BASE64_BINARY, ONE, 0)
                .arg(0, str, ONE, null));
            register("collation-key", 2, e => e.populate(() => new CollatingFunctionFree(), BuiltInAtomicType.BASE64_BINARY, ONE, 0)
                .arg(0, str, ONE, null).arg(1, str, ONE, null));
            register("contains-token", 2, e => e.populate(() => new ContainsToken(), BuiltInAtomicType.BOOLEAN, ONE, 0)
                .arg(0, str, STAR, BooleanValue.FALSE).arg(1, str, ONE, null));
            register("contains-token", 3, e => e.populate(() => new CollatingFunctionFree(), BuiltInAtomicType.BOOLEAN, ONE, 0)
                .arg(0, str, STAR, BooleanValue.FALSE).arg(1, str, ONE, null).arg(2, str, ONE, null));
            registerStringToString("upper-case", () => new UpperCase());
            registerStringToString("lower-case", () => new LowerCase());
            registerStringToString("normalize-space", () => new NormalizeSpace_1());
            registerStringToString("encode-for-uri", () => new EncodeForUri());
            registerStringToString("iri-to-uri", () => new IriToUri());
            registerStringToString("escape-html-uri", () => new EscapeHtmlUri());
            register("normalize-unicode", 1, 2, e => e.populate(() => new NormalizeUnicode(), str, ONE, 0)
                .arg(0, str, OPT, emptyString).arg(1, str, ONE, null));
            register("translate", 3, e => e.populate(() => new Translate(), str, ONE, 0)
                .arg(0, str, OPT, emptyString).arg(1, str, ONE, null).arg(2, str, ONE, null));
            register("string-to-codepoints", 1, e => e.populate(() => new StringToCodepoints(), BuiltInAtomicType.INTEGER, STAR, 0)
                .arg(0, str, OPT, EMPTY));
            register("codepoints-to-string", 1, e => e.populate(() => new CodepointsToString(), str, ONE, 0)
                .arg(0, BuiltInAtomicType.INTEGER, STAR, null));
            register("codepoint-equal", 2, e => e.populate(() => new CodepointEqual(), BuiltInAtomicType.BOOLEAN, OPT, 0)
                .arg(0, str, OPT, EMPTY).arg(1, str, OPT, EMPTY));
            register("string-join", 1, 2, e => e.populate(() => new StringJoin(), str, ONE, 0)
                .arg(0, BuiltInAtomicType.ANY_ATOMIC, STAR, emptyString).arg(1, str, ONE, null));
            register("matches", 2, 3, e => e.populate(() => new Matches(), BuiltInAtomicType.BOOLEAN, ONE, 0)
                .arg(0, str, OPT, null).arg(1, str, ONE, null).arg(2, str, ONE, null));
            register("replace", 3, 4, e => e.populate(() => new Replace(), str, ONE, 0)
                .arg(0, str, OPT, emptyString).arg(1, str, ONE, null).arg(2, str, ONE, null).arg(3, str, ONE, null));
            register("tokenize", 1, e => e.populate(() => new Tokenize_1(), str, STAR, 0)
                .arg(0, str, OPT, EMPTY));
            register("tokenize", 2, e => e.populate(() => new RegexFunctionSansFlags(), str, STAR, 0)
                .arg(0, str, OPT, EMPTY).arg(1, str, ONE, null));
            register("tokenize", 3, e => e.populate(() => new Tokenize_3(), str, STAR, 0)
                .arg(0, str, OPT, EMPTY).arg(1, str, ONE, null).arg(2, str, ONE, null));
            register("analyze-string", 2, 3, e => e.populate(() => new AnalyzeString(), NodeKindType.ELEMENT, ONE, LATE)
                .arg(0, str, OPT, null).arg(1, str, ONE, null).arg(2, str, ONE, null));
            register("QName", 2, e => e.populate(() => new QNameFn(), BuiltInAtomicType.QNAME, ONE, 0)
                .arg(0, str, OPT, null).arg(1, str, ONE, null));
            register("resolve-QName", 2, e => e.populate(() => new ResolveQName(), BuiltInAtomicType.QNAME, OPT, CARD0)
                .arg(0, str, OPT, EMPTY).arg(1, NodeKindType.ELEMENT, ONE | INS, null));
            register("prefix-from-QName", 1, e => e.populate(() => new PrefixFromQName(), BuiltInAtomicType.NCNAME, OPT, 0)
                .arg(0, BuiltInAtomicType.QNAME, OPT, EMPTY));
            register("local-name-from-QName", 1, e => e.populate(() => new LocalNameFromQName(), BuiltInAtomicType.NCNAME, OPT, CARD0)
                .arg(0, BuiltInAtomicType.QNAME, OPT, EMPTY));
            register("namespace-uri-from-QName", 1, e => e.populate(() => new NamespaceUriFromQName(), BuiltInAtomicType.ANY_URI, OPT, CARD0)
                .arg(0, BuiltInAtomicType.QNAME, OPT, EMPTY));
            register("namespace-uri-for-prefix", 2, e => e.populate(() => new NamespaceForPrefix(), BuiltInAtomicType.ANY_URI, OPT, 0)
                .arg(0, str, OPT, null).arg(1, NodeKindType.ELEMENT, ONE | INS, null));
            register("in-scope-prefixes", 1, e => e.populate(() => new InScopePrefixes(), str, STAR, 0)
                .arg(0, NodeKindType.ELEMENT, ONE | INS, null));
            register("resolve-uri", 1, 2, e => e.populate(() => new ResolveURI(), BuiltInAtomicType.ANY_URI, OPT, CARD0)
                .arg(0, str, OPT, EMPTY).arg(1, str, ONE, null));
            register("static-base-uri", 0, e => e.populate(() => new StaticBaseUri(), BuiltInAtomicType.ANY_URI, OPT, 0));
            register("default-collation", 0, e => e.populate(() => new DefaultCollation(), str, ONE, 0));
            register("default-language", 0, e => e.populate(() => new DefaultLanguage(), BuiltInAtomicType.LANGUAGE, ONE, 0));
            register("true", 0, e => e.populate(() => new TrueFn(), BuiltInAtomicType.BOOLEAN, ONE, 0));
            register("false", 0, e => e.populate(() => new FalseFn(), BuiltInAtomicType.BOOLEAN, ONE, 0));
            register("boolean", 1, e => e.populate(() => new BooleanFn(), BuiltInAtomicType.BOOLEAN, ONE, 0)
                .arg(0, AnyItemType.INSTANCE, STAR | INS, BooleanValue.FALSE));
            register("not", 1, e => e.populate(() => new NotFn(), BuiltInAtomicType.BOOLEAN, ONE, 0)
                .arg(0, AnyItemType.INSTANCE, STAR | INS, BooleanValue.TRUE));
        }

        /// <summary>Registers a function of two optional strings at arity 2, and at arity 3 with a collation argument.</summary>
        private void registerCollating(string name, Supplier<SystemFunction> factory, ItemType resultType, Sequence resultIfSecondEmpty)
        {
            register(name, 2, e => e.populate(factory, resultType, ONE, 0)
                .arg(0, BuiltInAtomicType.STRING, OPT, null).arg(1, BuiltInAtomicType.STRING, OPT, resultIfSecondEmpty));
            register(name, 3, e => e.populate(() => new CollatingFunctionFree(), resultType, ONE, 0)
                .arg(0, BuiltInAtomicType.STRING, OPT, null).arg(1, BuiltInAtomicType.STRING, OPT, resultIfSecondEmpty)
                .arg(2, BuiltInAtomicType.STRING, ONE, null));
        }

        /// <summary>Registers a function from an optional string to a string, the zero-length string for an empty argument.</summary>
        private void registerStringToString(string name, Supplier<SystemFunction> factory)
        {
            register(name, 1, e => e.populate(factory, BuiltInAtomicType.STRING, ONE, 0)
                .arg(0, BuiltInAtomicType.STRING, OPT, StringValue.EMPTY_STRING));
        }

        /// <summary>The entry for a name and arity; fn:concat has one for every arity from two up.</summary>
        public override Entry getFunctionDetails(string name, int arity)
        {
            Entry e = base.getFunctionDetails(name, arity);
            if (e != null || name != "concat" || arity < 2)
            {
                return e;
            }
            e = new Entry(new StructuredQName(getConventionalPrefix(), getNamespace(), name), arity) { functionSet = this };
            e.populate(() => new Concat(), BuiltInAtomicType.STRING, ONE, 0);
            for (int i = 0; i < arity; i++)
            {
                e.arg(i, BuiltInAtomicType.ANY_ATOMIC, OPT, null);
            }
            return e;
        }
    }
}
