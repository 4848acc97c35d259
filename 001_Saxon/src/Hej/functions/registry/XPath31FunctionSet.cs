namespace Saxon.Hej.functions.registry
{
    using Saxon.Hej.functions;
    using Saxon.Hej.functions.hof;
    using Saxon.Hej.ma.arrays;
    using Saxon.Hej.ma.json;
    using Saxon.Hej.ma.map;
    using Saxon.Hej.type.gnode;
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

            // == higher-order functions, maps, arrays, JSON ==
            {
                SequenceType any = SequenceType.ANY_SEQUENCE, item = SequenceType.SINGLE_ITEM;
                ItemType anyItem = AnyItemType.INSTANCE, function = AnyFunctionType.INSTANCE;
                register("function-lookup", 2, e => e.populate(() => new FunctionLookup(), function, OPT, LATE)
                    .arg(0, BuiltInAtomicType.QNAME, ONE, null).arg(1, BuiltInAtomicType.INTEGER, ONE, null));
                register("function-name", 1, e => e.populate(() => new FunctionName(), BuiltInAtomicType.QNAME, OPT, 0).arg(0, function, ONE, null));
                register("function-arity", 1, e => e.populate(() => new FunctionArity(), BuiltInAtomicType.INTEGER, ONE, 0).arg(0, function, ONE, null));
                register("for-each", 2, e => e.populate(() => new ForEachFn(), anyItem, STAR, LATE)
                    .arg(0, anyItem, STAR, EMPTY).arg(1, new SpecificFunctionType(new[] { item, any }), ONE, null));
                register("filter", 2, e => e.populate(() => new FilterFn(), anyItem, STAR, LATE)
                    .arg(0, anyItem, STAR | TRA, EMPTY).arg(1, new SpecificFunctionType(new[] { item, SequenceType.SINGLE_BOOLEAN }), ONE, null));
                register("fold-left", 3, e => e.populate(() => new FoldLeftFn(), anyItem, STAR, LATE)
                    .arg(0, anyItem, STAR, null).arg(1, anyItem, STAR, null).arg(2, new SpecificFunctionType(new[] { any, item, any }), ONE, null));
                register("fold-right", 3, e => e.populate(() => new FoldRightFn(), anyItem, STAR, LATE)
                    .arg(0, anyItem, STAR, null).arg(1, anyItem, STAR, null).arg(2, new SpecificFunctionType(new[] { item, any, any }), ONE, null));
                register("for-each-pair", 3, e => e.populate(() => new ForEachPairFn(), anyItem, STAR, LATE)
                    .arg(0, anyItem, STAR, EMPTY).arg(1, anyItem, STAR, EMPTY).arg(2, new SpecificFunctionType(new[] { item, item, any }), ONE, null));
                register("sort", 1, 3, e => e.populate(() => new Sort(), anyItem, STAR, LATE).arg(0, anyItem, STAR, EMPTY)
                    .arg(1, BuiltInAtomicType.STRING, OPT, null).arg(2, new SpecificFunctionType(new[] { item, SequenceType.ATOMIC_SEQUENCE }), ONE, null));
                register("apply", 2, e => e.populate(() => new ApplyFn(), anyItem, STAR, LATE)
                    .arg(0, function, ONE, null).arg(1, ArrayItemType.ANY_ARRAY_TYPE, ONE, null));
                register("random-number-generator", 0, 1, e => e.populate(() => new RandomNumberGenerator(), RandomNumberGenerator.RETURN_TYPE, ONE, LATE)
                    .arg(0, BuiltInAtomicType.ANY_ATOMIC, OPT, null));
                register("parse-json", 1, 2, e => e.populate(() => new ParseJsonFn(), anyItem, OPT, 0)
                    .arg(0, BuiltInAtomicType.STRING, OPT, EMPTY).arg(1, MapType.ANY_MAP_TYPE, ONE, null).setOptionDetails(ParseJsonFn.makeOptionsParameter(31)));
                register("json-doc", 1, 2, e => e.populate(() => new JsonDoc(), anyItem, OPT, LATE)
                    .arg(0, BuiltInAtomicType.STRING, OPT, EMPTY).arg(1, MapType.ANY_MAP_TYPE, ONE, null).setOptionDetails(ParseJsonFn.makeOptionsParameter(31)));
                register("json-to-xml", 1, 2, e => e.populate(() => new JsonToXMLFn(), JsonToXMLFn.RESULT_TYPE, OPT, LATE)
                    .arg(0, BuiltInAtomicType.STRING, OPT, EMPTY).arg(1, MapType.ANY_MAP_TYPE, ONE, null).setOptionDetails(JsonToXMLFn.makeOptionsParameter(31)));
                register("xml-to-json", 1, 2, e => e.populate(() => new XMLToJsonFn(), BuiltInAtomicType.STRING, OPT, LATE)
                    .arg(0, AnyXNodeType.getInstance(), OPT | ABS, EMPTY).arg(1, MapType.ANY_MAP_TYPE, ONE, null).setOptionDetails(XMLToJsonFn.makeOptionsParameter(31)));
            }

            // == sequences ==
        }
    }
}
