namespace Saxon.Hej.functions.registry
{
    using Saxon.Hej.functions;
    using Saxon.Hej.type;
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
    }
}
