namespace Saxon.Hej.functions.registry
{
    using Saxon.Ejava.util.function;
    using Saxon.Hej.functions;
    using Saxon.Hej.functions.hof;
    using Saxon.Hej.ma.arrays;
    using Saxon.Hej.ma.json;
    using Saxon.Hej.ma.map;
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
        /// <summary>
        /// Created once when the class is initialized; getInstance always returns this same object.
        /// </summary>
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
            {
                ItemType xsNumeric = NumericType.getInstance();
                BuiltInAtomicType xsAnyAtomic = BuiltInAtomicType.ANY_ATOMIC, xsString = BuiltInAtomicType.STRING, xsInteger = BuiltInAtomicType.INTEGER;
                // In arg(index, type, cardinality, ifEmpty), ifEmpty is the result when that
                // argument is empty: EMPTY gives an empty result, e.g. abs(()) is (); null sets no
                // such result.
                register("abs", 1, e => e.populate(() => new Abs(), xsNumeric, OPT, CARD0).arg(0, xsNumeric, OPT, EMPTY));
                register("ceiling", 1, e => e.populate(() => new Ceiling(), xsNumeric, OPT, CARD0).arg(0, xsNumeric, OPT, EMPTY));
                register("floor", 1, e => e.populate(() => new Floor(), xsNumeric, OPT, CARD0).arg(0, xsNumeric, OPT, EMPTY));
                // The builder runs for each arity in the range; the integer precision argument
                // applies only to the two-argument form and must be exactly one value.
                register("round", 1, 2, e => e.populate(() => new Round(), xsNumeric, OPT, CARD0)
                    .arg(0, xsNumeric, OPT, EMPTY).arg(1, xsInteger, ONE, null));
                register("round-half-to-even", 1, 2, e => e.populate(() => new RoundHalfToEven(), xsNumeric, OPT, CARD0)
                    .arg(0, xsNumeric, OPT, EMPTY).arg(1, xsInteger, ONE, null));
                // Both arities share Number_1; the arity-0 form reads the context item. number(())
                // is NaN, not empty, so the argument has no empty result and the result is always
                // one double.
                register("number", 0, e => e.populate(() => new Number_1(), BuiltInAtomicType.DOUBLE, ONE, CITEM | LATE));
                register("number", 1, e => e.populate(() => new Number_1(), BuiltInAtomicType.DOUBLE, ONE, 0).arg(0, xsAnyAtomic, OPT, null));
                register("format-integer", 2, 3, e => e.populate(() => new FormatInteger(), xsString, ONE, 0)
                    .arg(0, xsInteger, OPT, null).arg(1, xsString, ONE, null).arg(2, xsString, OPT, null));
                register("format-number", 2, 3, e => e.populate(() => new FormatNumber(), xsString, ONE, 0)
                    .arg(0, xsNumeric, OPT, null).arg(1, xsString, ONE, null).arg(2, xsString, OPT, null));
                // sum#1 always returns one value, 0 for empty input; sum#2 returns $zero for empty
                // input, which may itself be empty, hence OPT.
                register("sum", 1, e => e.populate(() => new Sum(), xsAnyAtomic, ONE, 0).arg(0, xsAnyAtomic, STAR, null));
                register("sum", 2, e => e.populate(() => new Sum(), xsAnyAtomic, OPT, 0).arg(0, xsAnyAtomic, STAR, null).arg(1, xsAnyAtomic, OPT, null));
                register("avg", 1, e => e.populate(() => new Average(), xsAnyAtomic, OPT, 0).arg(0, xsAnyAtomic, STAR, EMPTY));
                register("min", 1, e => e.populate(() => new Minimax.Min(), xsAnyAtomic, OPT, LATE).arg(0, xsAnyAtomic, STAR, EMPTY));
                register("max", 1, e => e.populate(() => new Minimax.Max(), xsAnyAtomic, OPT, LATE).arg(0, xsAnyAtomic, STAR, EMPTY));
                // Every form with an explicit collation argument in this set uses
                // CollatingFunctionFree, not the class of the shorter form.
                register("min", 2, e => e.populate(() => new CollatingFunctionFree(), xsAnyAtomic, OPT, LATE).arg(0, xsAnyAtomic, STAR, EMPTY).arg(1, xsString, ONE, null));
                register("max", 2, e => e.populate(() => new CollatingFunctionFree(), xsAnyAtomic, OPT, LATE).arg(0, xsAnyAtomic, STAR, EMPTY).arg(1, xsString, ONE, null));

                registerAccessor("year-from-dateTime", BuiltInAtomicType.DATE_TIME, xsInteger, () => new AccessorFn.YearFromDateTime());
                registerAccessor("month-from-dateTime", BuiltInAtomicType.DATE_TIME, xsInteger, () => new AccessorFn.MonthFromDateTime());
                registerAccessor("day-from-dateTime", BuiltInAtomicType.DATE_TIME, xsInteger, () => new AccessorFn.DayFromDateTime());
                registerAccessor("hours-from-dateTime", BuiltInAtomicType.DATE_TIME, xsInteger, () => new AccessorFn.HoursFromDateTime());
                registerAccessor("minutes-from-dateTime", BuiltInAtomicType.DATE_TIME, xsInteger, () => new AccessorFn.MinutesFromDateTime());
                // Seconds are decimal rather than integer because they can carry a fraction.
                registerAccessor("seconds-from-dateTime", BuiltInAtomicType.DATE_TIME, BuiltInAtomicType.DECIMAL, () => new AccessorFn.SecondsFromDateTime());
                // The result is empty when the value has no timezone, hence OPT.
                registerAccessor("timezone-from-dateTime", BuiltInAtomicType.DATE_TIME, BuiltInAtomicType.DAY_TIME_DURATION, () => new AccessorFn.TimezoneFromDateTime());
                // The date and time accessors reuse the dateTime classes; only the declared
                // argument type differs.
                registerAccessor("year-from-date", BuiltInAtomicType.DATE, xsInteger, () => new AccessorFn.YearFromDateTime());
                registerAccessor("month-from-date", BuiltInAtomicType.DATE, xsInteger, () => new AccessorFn.MonthFromDateTime());
                registerAccessor("day-from-date", BuiltInAtomicType.DATE, xsInteger, () => new AccessorFn.DayFromDateTime());
                registerAccessor("timezone-from-date", BuiltInAtomicType.DATE, BuiltInAtomicType.DAY_TIME_DURATION, () => new AccessorFn.TimezoneFromDateTime());
                registerAccessor("hours-from-time", BuiltInAtomicType.TIME, xsInteger, () => new AccessorFn.HoursFromDateTime());
                registerAccessor("minutes-from-time", BuiltInAtomicType.TIME, xsInteger, () => new AccessorFn.MinutesFromDateTime());
                registerAccessor("seconds-from-time", BuiltInAtomicType.TIME, BuiltInAtomicType.DECIMAL, () => new AccessorFn.SecondsFromDateTime());
                registerAccessor("timezone-from-time", BuiltInAtomicType.TIME, BuiltInAtomicType.DAY_TIME_DURATION, () => new AccessorFn.TimezoneFromDateTime());
                registerAccessor("years-from-duration", BuiltInAtomicType.DURATION, xsInteger, () => new AccessorFn.YearsFromDuration());
                registerAccessor("months-from-duration", BuiltInAtomicType.DURATION, xsInteger, () => new AccessorFn.MonthsFromDuration());
                registerAccessor("days-from-duration", BuiltInAtomicType.DURATION, xsInteger, () => new AccessorFn.DaysFromDuration());
                registerAccessor("hours-from-duration", BuiltInAtomicType.DURATION, xsInteger, () => new AccessorFn.HoursFromDuration());
                registerAccessor("minutes-from-duration", BuiltInAtomicType.DURATION, xsInteger, () => new AccessorFn.MinutesFromDuration());
                registerAccessor("seconds-from-duration", BuiltInAtomicType.DURATION, BuiltInAtomicType.DECIMAL, () => new AccessorFn.SecondsFromDuration());
                // foreach gives each pass its own dtType, so every builder lambda captures its own
                // type, even if run later.
                foreach (BuiltInAtomicType dtType in new[] { BuiltInAtomicType.DATE_TIME, BuiltInAtomicType.DATE, BuiltInAtomicType.TIME })
                {
                    // DATE_TIME is special-cased to "dateTime"; date and time take their name from
                    // getName(), e.g. adjust-date-to-timezone.
                    string dtName = dtType == BuiltInAtomicType.DATE_TIME ? "dateTime" : dtType.getName();
                    // Only the one-argument form depends on the implicit timezone, hence LATE
                    // there alone.
                    register("adjust-" + dtName + "-to-timezone", 1, e => e.populate(() => new AdjustToTimezone(), dtType, OPT, CARD0 | LATE).arg(0, dtType, OPT, EMPTY));
                    register("adjust-" + dtName + "-to-timezone", 2, e => e.populate(() => new AdjustToTimezone(), dtType, OPT, CARD0)
                        .arg(0, dtType, OPT, EMPTY).arg(1, BuiltInAtomicType.DAY_TIME_DURATION, OPT, null));
                    // Arities 2 and 5 only; one builder declares all five parameters for both.
                    foreach (int fmtArity in new[] { 2, 5 })
                    {
                        register("format-" + dtName, fmtArity, e => e.populate(() => new FormatDate(), xsString, OPT, CARD0)
                            .arg(0, dtType, OPT, EMPTY).arg(1, xsString, ONE, null).arg(2, xsString, OPT, null).arg(3, xsString, OPT, null).arg(4, xsString, OPT, null));
                    }
                }
                // Either argument empty gives an empty result.
                register("dateTime", 2, e => e.populate(() => new DateTimeConstructor(), BuiltInAtomicType.DATE_TIME, OPT, 0)
                    .arg(0, BuiltInAtomicType.DATE, OPT, EMPTY).arg(1, BuiltInAtomicType.TIME, OPT, EMPTY));
                // The result is xs:dateTimeStamp, so it always carries a timezone.
                register("current-dateTime", 0, e => e.populate(() => new DynamicContextAccessor.CurrentDateTime(), BuiltInAtomicType.DATE_TIME_STAMP, ONE, LATE));
                register("current-date", 0, e => e.populate(() => new DynamicContextAccessor.CurrentDate(), BuiltInAtomicType.DATE, ONE, LATE));
                register("current-time", 0, e => e.populate(() => new DynamicContextAccessor.CurrentTime(), BuiltInAtomicType.TIME, ONE, LATE));
                register("parse-ietf-date", 1, e => e.populate(() => new ParseIetfDate(), BuiltInAtomicType.DATE_TIME, OPT, 0).arg(0, xsString, OPT, EMPTY));
                register("implicit-timezone", 0, e => e.populate(() => new DynamicContextAccessor.ImplicitTimezone(), BuiltInAtomicType.DAY_TIME_DURATION, ONE, LATE));

                // A local function may be called before its declaration, so the calls above are
                // valid.
                void registerAccessor(string name, ItemType argType, ItemType resultType, Ejava.util.function.Supplier<SystemFunction> factory)
                {
                    register(name, 1, e => e.populate(factory, resultType, OPT, 0).arg(0, argType, OPT, EMPTY));
                }
            }

            // == nodes, documents, resources, context, diagnostics ==
            ItemType node = type.gnode.AnyXNodeType.getInstance();
            // Each accessor has an arity-0 form that applies it to the context item.
            void accessor(string name, System.Func<SystemFunction> f, ItemType result, int card, ItemType argType, int usage, om.Sequence ifEmpty)
            {
                // The arity-0 entry uses ContextItemAccessorFunction; f serves only the
                // one-argument form.
                register(name, 0, e => e.populate(() => new ContextItemAccessorFunction(), result, card, CITEM | LATE));
                // The usage flag is ORed into the cardinality of argument 0.
                register(name, 1, e => e.populate(() => f(), result, card, 0).arg(0, argType, OPT | usage, ifEmpty));
            }
            // name, local-name and namespace-uri give a zero-length value for an empty argument,
            // so their result is ONE; node-name, nilled, base-uri, document-uri, root and path
            // give empty instead.
            accessor("name", () => new Name_1(), BuiltInAtomicType.STRING, ONE, node, INS, StringValue.EMPTY_STRING);
            accessor("local-name", () => new LocalName_1(), BuiltInAtomicType.STRING, ONE, node, INS, StringValue.EMPTY_STRING);
            accessor("namespace-uri", () => new NamespaceUri_1(), BuiltInAtomicType.ANY_URI, ONE, node, INS, new AnyURIValue(""));
            accessor("node-name", () => new NodeName_1(), BuiltInAtomicType.QNAME, OPT, node, INS, EMPTY);
            accessor("nilled", () => new Nilled_1(), BuiltInAtomicType.BOOLEAN, OPT, node, INS, EMPTY);
            accessor("base-uri", () => new BaseUri_1(), BuiltInAtomicType.ANY_URI, OPT, node, INS, EMPTY);
            accessor("document-uri", () => new DocumentUri_1(), BuiltInAtomicType.ANY_URI, OPT, node, INS, EMPTY);
            accessor("root", () => new Root_1(), node, OPT, node, NAV, EMPTY);
            accessor("path", () => new PathFn(), BuiltInAtomicType.STRING, OPT, node, NAV, EMPTY);
            // has-children(()) is false, not empty.
            accessor("has-children", () => new HasChildren_1(), BuiltInAtomicType.BOOLEAN, ONE, node, INS, BooleanValue.FALSE);
            accessor("generate-id", () => new GenerateId_1(), BuiltInAtomicType.STRING, ONE, node, INS, StringValue.EMPTY_STRING);
            accessor("string", () => new String_1(), BuiltInAtomicType.STRING, ONE, Type.ITEM_TYPE, ABS, StringValue.EMPTY_STRING);
            // data takes a sequence of any length (STAR), while accessor() declares its argument
            // OPT, so it is registered by hand.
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
            // position and last carry POSN and LAST rather than CITEM.
            register("position", 0, e => e.populate(() => new PositionAndLast.Position(), BuiltInAtomicType.INTEGER, ONE, POSN | LATE));
            register("last", 0, e => e.populate(() => new PositionAndLast.Last(), BuiltInAtomicType.INTEGER, ONE, LAST | LATE));
            register("doc", 1, e => e.populate(() => new Doc(), type.gnode.NodeKindType.DOCUMENT, OPT, LATE)
                .arg(0, BuiltInAtomicType.STRING, OPT, EMPTY));
            // doc-available(()) is false, not empty.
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
            // The declared false for an empty $href matches the null check in
            // UnparsedTextAvailable.call, as EMPTY above matches the one in
            // UnparsedTextLines.call.
            register("unparsed-text-available", 1, 2, e => e.populate(() => new UnparsedTextAvailable(), BuiltInAtomicType.BOOLEAN, ONE, LATE)
                .arg(0, BuiltInAtomicType.STRING, OPT, BooleanValue.FALSE)
                .arg(1, BuiltInAtomicType.STRING, ONE, null));
            register("environment-variable", 1, e => e.populate(() => new EnvironmentVariable(), BuiltInAtomicType.STRING, OPT, LATE)
                .arg(0, BuiltInAtomicType.STRING, ONE, null));
            register("available-environment-variables", 0, e => e.populate(() => new AvailableEnvironmentVariables(), BuiltInAtomicType.STRING, STAR, LATE));
            // parse-xml returns a document holding an element; parse-xml-fragment returns any
            // document node, since a fragment need not have one root element.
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
            // As with min and max, the collation form uses CollatingFunctionFree.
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
            {
                // The braces keep these locals apart; the sequences block below declares its own
                // anyItem.
                SequenceType any = SequenceType.ANY_SEQUENCE, item = SequenceType.SINGLE_ITEM;
                ItemType anyItem = AnyItemType.INSTANCE, function = AnyFunctionType.INSTANCE;
                register("function-lookup", 2, e => e.populate(() => new FunctionLookup(), function, OPT, LATE)
                    .arg(0, BuiltInAtomicType.QNAME, ONE, null).arg(1, BuiltInAtomicType.INTEGER, ONE, null));
                register("function-name", 1, e => e.populate(() => new FunctionName(), BuiltInAtomicType.QNAME, OPT, 0).arg(0, function, ONE, null));
                register("function-arity", 1, e => e.populate(() => new FunctionArity(), BuiltInAtomicType.INTEGER, ONE, 0).arg(0, function, ONE, null));
                // A SpecificFunctionType lists parameter types then the result type; e.g.
                // for-each's function is function(item()) as item()*.
                register("for-each", 2, e => e.populate(() => new ForEachFn(), anyItem, STAR, LATE)
                    .arg(0, anyItem, STAR, EMPTY).arg(1, new SpecificFunctionType(new[] { item, any }), ONE, null));
                register("filter", 2, e => e.populate(() => new FilterFn(), anyItem, STAR, LATE)
                    .arg(0, anyItem, STAR | TRA, EMPTY).arg(1, new SpecificFunctionType(new[] { item, SequenceType.SINGLE_BOOLEAN }), ONE, null));
                // fold-left's function takes the accumulator first, as FoldLeftFold passes it;
                // fold-right's takes the item first. $seq has no empty result because an empty
                // $seq yields $zero.
                register("fold-left", 3, e => e.populate(() => new FoldLeftFn(), anyItem, STAR, LATE)
                    .arg(0, anyItem, STAR, null).arg(1, anyItem, STAR, null).arg(2, new SpecificFunctionType(new[] { any, item, any }), ONE, null));
                register("fold-right", 3, e => e.populate(() => new FoldRightFn(), anyItem, STAR, LATE)
                    .arg(0, anyItem, STAR, null).arg(1, anyItem, STAR, null).arg(2, new SpecificFunctionType(new[] { item, any, any }), ONE, null));
                register("for-each-pair", 3, e => e.populate(() => new ForEachPairFn(), anyItem, STAR, LATE)
                    .arg(0, anyItem, STAR, EMPTY).arg(1, anyItem, STAR, EMPTY).arg(2, new SpecificFunctionType(new[] { item, item, any }), ONE, null));
                // The builder runs for arities 1 to 3; the collation may be empty and the key
                // function must be exactly one.
                register("sort", 1, 3, e => e.populate(() => new Sort(), anyItem, STAR, LATE).arg(0, anyItem, STAR, EMPTY)
                    .arg(1, BuiltInAtomicType.STRING, OPT, null).arg(2, new SpecificFunctionType(new[] { item, SequenceType.ATOMIC_SEQUENCE }), ONE, null));
                register("apply", 2, e => e.populate(() => new ApplyFn(), anyItem, STAR, LATE)
                    .arg(0, function, ONE, null).arg(1, ArrayItemType.ANY_ARRAY_TYPE, ONE, null));
                register("random-number-generator", 0, 1, e => e.populate(() => new RandomNumberGenerator(), RandomNumberGenerator.RETURN_TYPE, ONE, LATE)
                    .arg(0, BuiltInAtomicType.ANY_ATOMIC, OPT, null));
                // parse-json and json-doc share the same option details from ParseJsonFn.
                register("parse-json", 1, 2, e => e.populate(() => new ParseJsonFn(), anyItem, OPT, 0)
                    .arg(0, BuiltInAtomicType.STRING, OPT, EMPTY).arg(1, MapType.ANY_MAP_TYPE, ONE, null).setOptionDetails(ParseJsonFn.makeOptionsParameter(31)));
                register("json-doc", 1, 2, e => e.populate(() => new JsonDoc(), anyItem, OPT, LATE)
                    .arg(0, BuiltInAtomicType.STRING, OPT, EMPTY).arg(1, MapType.ANY_MAP_TYPE, ONE, null).setOptionDetails(ParseJsonFn.makeOptionsParameter(31)));
                register("json-to-xml", 1, 2, e => e.populate(() => new JsonToXMLFn(), JsonToXMLFn.RESULT_TYPE, OPT, LATE)
                    .arg(0, BuiltInAtomicType.STRING, OPT, EMPTY).arg(1, MapType.ANY_MAP_TYPE, ONE, null).setOptionDetails(JsonToXMLFn.makeOptionsParameter(31)));
                // Any node kind is accepted, with ABS as its usage flag.
                register("xml-to-json", 1, 2, e => e.populate(() => new XMLToJsonFn(), BuiltInAtomicType.STRING, OPT, LATE)
                    .arg(0, AnyXNodeType.getInstance(), OPT | ABS, EMPTY).arg(1, MapType.ANY_MAP_TYPE, ONE, null).setOptionDetails(XMLToJsonFn.makeOptionsParameter(31)));
                register("load-xquery-module", 1, 2, e => e.populate(() => new LoadXqueryModule(), LoadXqueryModule.RESULT_TYPE, ONE, LATE)
                    .arg(0, BuiltInAtomicType.STRING, ONE, null).arg(1, MapType.ANY_MAP_TYPE, ONE, null).setOptionDetails(LoadXqueryModule.makeOptionsParameter(31)));
            }

            // == sequences ==
            {
                ItemType anyItem = AnyItemType.INSTANCE;
                // empty, exists and count have no empty result: for empty input they give true,
                // false and 0.
                register("empty", 1, e => e.populate(() => new Empty(), BuiltInAtomicType.BOOLEAN, ONE, 0).arg(0, anyItem, STAR | INS, null));
                register("exists", 1, e => e.populate(() => new Exists(), BuiltInAtomicType.BOOLEAN, ONE, 0).arg(0, anyItem, STAR | INS, null));
                register("count", 1, e => e.populate(() => new Count(), BuiltInAtomicType.INTEGER, ONE, 0).arg(0, anyItem, STAR | INS, null));
                register("head", 1, e => e.populate(() => new HeadFn(), anyItem, OPT, 0).arg(0, anyItem, STAR | TRA, EMPTY));
                register("tail", 1, e => e.populate(() => new TailFn(), anyItem, STAR, 0).arg(0, anyItem, STAR | TRA, EMPTY));
                // Neither sequence has an empty result; if one is empty the result is the other.
                register("insert-before", 3, e => e.populate(() => new InsertBefore(), anyItem, STAR, 0)
                    .arg(0, anyItem, STAR | TRA, null).arg(1, BuiltInAtomicType.INTEGER, ONE, null).arg(2, anyItem, STAR | TRA, null));
                register("remove", 2, e => e.populate(() => new Remove(), anyItem, STAR, 0)
                    .arg(0, anyItem, STAR | TRA, EMPTY).arg(1, BuiltInAtomicType.INTEGER, ONE, null));
                register("reverse", 1, e => e.populate(() => new Reverse(), anyItem, STAR, 0).arg(0, anyItem, STAR | NAV, EMPTY));
                // The two arities use separate classes; positions are doubles, so fractional and
                // infinite values are accepted.
                register("subsequence", 2, e => e.populate(() => new Subsequence_2(), anyItem, STAR, 0)
                    .arg(0, anyItem, STAR | TRA, EMPTY).arg(1, BuiltInAtomicType.DOUBLE, ONE, null));
                register("subsequence", 3, e => e.populate(() => new Subsequence_3(), anyItem, STAR, 0)
                    .arg(0, anyItem, STAR | TRA, EMPTY).arg(1, BuiltInAtomicType.DOUBLE, ONE, null).arg(2, BuiltInAtomicType.DOUBLE, ONE, null));
                register("unordered", 1, e => e.populate(() => new Unordered(), anyItem, STAR, 0).arg(0, anyItem, STAR | TRA, EMPTY));
                // These narrow the cardinality of item()* input; no empty result is given because
                // exactly-one(()) and one-or-more(()) raise errors.
                register("zero-or-one", 1, e => e.populate(() => new TreatFn.ZeroOrOne(), anyItem, OPT, 0).arg(0, anyItem, STAR | TRA, null));
                register("one-or-more", 1, e => e.populate(() => new TreatFn.OneOrMore(), anyItem, PLUS, 0).arg(0, anyItem, STAR | TRA, null));
                register("exactly-one", 1, e => e.populate(() => new TreatFn.ExactlyOne(), anyItem, ONE, 0).arg(0, anyItem, STAR | TRA, null));
                register("index-of", 2, e => e.populate(() => new IndexOf(), BuiltInAtomicType.INTEGER, STAR, 0)
                    .arg(0, BuiltInAtomicType.ANY_ATOMIC, STAR, EMPTY).arg(1, BuiltInAtomicType.ANY_ATOMIC, ONE, null));
                register("index-of", 3, e => e.populate(() => new CollatingFunctionFree(), BuiltInAtomicType.INTEGER, STAR, 0)
                    .arg(0, BuiltInAtomicType.ANY_ATOMIC, STAR, EMPTY).arg(1, BuiltInAtomicType.ANY_ATOMIC, ONE, null).arg(2, BuiltInAtomicType.STRING, ONE, null));
                register("distinct-values", 1, e => e.populate(() => new DistinctValues(), BuiltInAtomicType.ANY_ATOMIC, STAR, 0)
                    .arg(0, BuiltInAtomicType.ANY_ATOMIC, STAR, EMPTY));
                register("distinct-values", 2, e => e.populate(() => new CollatingFunctionFree(), BuiltInAtomicType.ANY_ATOMIC, STAR, 0)
                    .arg(0, BuiltInAtomicType.ANY_ATOMIC, STAR, EMPTY).arg(1, BuiltInAtomicType.STRING, ONE, null));
            }
        }

        /// <summary>fn: functions on strings, regular expressions, QNames and URIs, and the boolean functions.</summary>
        private void registerStringFunctions()
        {
            BuiltInAtomicType str = BuiltInAtomicType.STRING;
            Sequence emptyString = StringValue.EMPTY_STRING;
            // Unlike the node accessors, string-length#0 and normalize-space#0 have their own
            // classes.
            register("string-length", 0, e => e.populate(() => new StringLength_0(), BuiltInAtomicType.INTEGER, ONE, CITEM | LATE));
            register("normalize-space", 0, e => e.populate(() => new NormalizeSpace_0(), str, ONE, CITEM | LATE));
            // string-length(()) is 0, not empty, so no empty result is declared.
            register("string-length", 1, e => e.populate(() => new StringLength_1(), BuiltInAtomicType.INTEGER, ONE, 0)
                .arg(0, str, OPT, null));
            // substring((), 1) is the zero-length string.
            register("substring", 2, 3, e => e.populate(() => new Substring(), str, ONE, 0)
                .arg(0, str, OPT, emptyString).arg(1, BuiltInAtomicType.DOUBLE, ONE, null).arg(2, BuiltInAtomicType.DOUBLE, ONE, null));
            // An empty second string makes the answer true whatever the first; e.g.
            // contains("abc", ()) is true.
            registerCollating("contains", () => new Contains(), BuiltInAtomicType.BOOLEAN, BooleanValue.TRUE);
            registerCollating("starts-with", () => new StartsWith(), BuiltInAtomicType.BOOLEAN, BooleanValue.TRUE);
            registerCollating("ends-with", () => new EndsWith(), BuiltInAtomicType.BOOLEAN, BooleanValue.TRUE);
            // No empty result: substring-after("abc", ()) is "abc", which depends on the first
            // argument.
            registerCollating("substring-before", () => new SubstringBefore(), str, null);
            registerCollating("substring-after", () => new SubstringAfter(), str, null);
            // Either string empty gives an empty result, hence OPT.
            register("compare", 2, e => e.populate(() => new Compare(), BuiltInAtomicType.INTEGER, OPT, 0)
                .arg(0, str, OPT, EMPTY).arg(1, str, OPT, EMPTY));
            register("compare", 3, e => e.populate(() => new CollatingFunctionFree(), BuiltInAtomicType.INTEGER, OPT, 0)
                .arg(0, str, OPT, EMPTY).arg(1, str, OPT, EMPTY).arg(2, str, ONE, null));
            register("collation-key", 1, e => e.populate(() => new CollationKeyFn(), BuiltInAtomicType.BASE64_BINARY, ONE, 0)
                .arg(0, str, ONE, null));
            register("collation-key", 2, e => e.populate(() => new CollatingFunctionFree(), BuiltInAtomicType.BASE64_BINARY, ONE, 0)
                .arg(0, str, ONE, null).arg(1, str, ONE, null));
            // An empty input sequence contains no token, so the result is false.
            register("contains-token", 2, e => e.populate(() => new ContainsToken(), BuiltInAtomicType.BOOLEAN, ONE, 0)
                .arg(0, str, STAR, BooleanValue.FALSE).arg(1, str, ONE, null));
            register("contains-token", 3, e => e.populate(() => new CollatingFunctionFree(), BuiltInAtomicType.BOOLEAN, ONE, 0)
                .arg(0, str, STAR, BooleanValue.FALSE).arg(1, str, ONE, null).arg(2, str, ONE, null));
            // e.g. upper-case(()) is the zero-length string.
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
            // An empty sequence of codepoints gives the zero-length string, not empty.
            register("codepoints-to-string", 1, e => e.populate(() => new CodepointsToString(), str, ONE, 0)
                .arg(0, BuiltInAtomicType.INTEGER, STAR, null));
            register("codepoint-equal", 2, e => e.populate(() => new CodepointEqual(), BuiltInAtomicType.BOOLEAN, OPT, 0)
                .arg(0, str, OPT, EMPTY).arg(1, str, OPT, EMPTY));
            // Items are atomic values of any type, not only strings; an empty sequence joins to
            // the zero-length string.
            register("string-join", 1, 2, e => e.populate(() => new StringJoin(), str, ONE, 0)
                .arg(0, BuiltInAtomicType.ANY_ATOMIC, STAR, emptyString).arg(1, str, ONE, null));
            // No empty result: an empty input counts as the zero-length string, which a pattern
            // such as "^$" matches.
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
            // Even an empty input yields one result element.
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
            // No empty result: an empty prefix selects the default namespace of the element.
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
            // boolean(()) is false and not(()) is true.
            register("boolean", 1, e => e.populate(() => new BooleanFn(), BuiltInAtomicType.BOOLEAN, ONE, 0)
                .arg(0, AnyItemType.INSTANCE, STAR | INS, BooleanValue.FALSE));
            register("not", 1, e => e.populate(() => new NotFn(), BuiltInAtomicType.BOOLEAN, ONE, 0)
                .arg(0, AnyItemType.INSTANCE, STAR | INS, BooleanValue.TRUE));
        }

        /// <summary>Registers a function of two optional strings at arity 2, and at arity 3 with a collation argument.</summary>
        private void registerCollating(string name, Supplier<SystemFunction> factory, ItemType resultType, Sequence resultIfSecondEmpty)
        {
            // factory serves only arity 2; arity 3 goes through CollatingFunctionFree.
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
            // Registered entries take precedence; concat below two arguments returns whatever the
            // base lookup gave, possibly null.
            Entry e = base.getFunctionDetails(name, arity);
            if (e != null || name != "concat" || arity < 2)
            {
                return e;
            }
            // Built afresh on every call, not cached; functionSet is set here because the entry is
            // not created through register().
            e = new Entry(new StructuredQName(getConventionalPrefix(), getNamespace(), name), arity) { functionSet = this };
            e.populate(() => new Concat(), BuiltInAtomicType.STRING, ONE, 0);
            // e.g. concat#4 gets four parameters, each an optional xs:anyAtomicType.
            for (int i = 0; i < arity; i++)
            {
                e.arg(i, BuiltInAtomicType.ANY_ATOMIC, OPT, null);
            }
            return e;
        }
    }
}
