namespace Saxon.Hej.functions.registry
{
    using Saxon.Hej.functions;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// The functions XSLT 3.0 adds to XPath in the fn: namespace (current, key, document,
    /// system-property, current-group, accumulator-before, ...), available in stylesheet expressions.
    /// </summary>
    public class XSLT30FunctionSet : BuiltInFunctionSet
    {
        /// <summary>
        /// The single shared instance; the constructor fills it during type initialization, so the
        /// registrations run once.
        /// </summary>
        private static readonly XSLT30FunctionSet THE_INSTANCE = new XSLT30FunctionSet();

        public static XSLT30FunctionSet getInstance() => THE_INSTANCE;

        /// <summary>
        /// A subclass constructor runs this first, so any functions it registers come after these.
        /// </summary>
        protected XSLT30FunctionSet()
        {
            init();
        }

        private void init()
        {
            // Every function here is registered with the LATE flag.
            ItemType xsString = BuiltInAtomicType.STRING, anyItem = AnyItemType.getInstance(), anyNode = AnyNodeTest();
            // The static functions shared with use-when processing are registered before the
            // XSLT-only ones.
            UseWhen30FunctionSet.registerStaticFunctions(this);
            register("current", 0, e => e.populate(() => new Current(), anyItem, ONE, LATE));
            // key accepts two or three arguments; the optional third names the node whose tree is
            // searched, and the result is any number of nodes.
            register("key", 2, 3, e => e.populate(() => new KeyFn(), anyNode, STAR, CITEM | LATE)
                .arg(0, xsString, ONE, null).arg(1, BuiltInAtomicType.ANY_ATOMIC, STAR, EMPTY).arg(2, anyNode, ONE, null));
            register("document", 1, 2, e => e.populate(() => new DocumentFn(), anyNode, STAR, LATE)
                .arg(0, anyItem, STAR, null).arg(1, anyNode, ONE, null));
            register("current-group", 0, e => e.populate(() => new CurrentGroup(), anyItem, STAR, LATE));
            register("current-grouping-key", 0, e => e.populate(() => new CurrentGroupingKey(), BuiltInAtomicType.ANY_ATOMIC, STAR, LATE));
            register("unparsed-entity-uri", 1, 2, e => e.populate(() => new UnparsedEntity.UnparsedEntityUri(), BuiltInAtomicType.ANY_URI, ONE, CITEM | LATE)
                .arg(0, xsString, ONE, null).arg(1, anyNode, ONE, null));
            register("unparsed-entity-public-id", 1, 2, e => e.populate(() => new UnparsedEntity.UnparsedEntityPublicId(), xsString, ONE, CITEM | LATE)
                .arg(0, xsString, ONE, null).arg(1, anyNode, ONE, null));
            register("accumulator-before", 1, e => e.populate(() => new AccumulatorFn.AccumulatorBefore(), anyItem, STAR, CITEM | LATE).arg(0, xsString, ONE, null));
            register("accumulator-after", 1, e => e.populate(() => new AccumulatorFn.AccumulatorAfter(), anyItem, STAR, CITEM | LATE).arg(0, xsString, ONE, null));
            register("current-merge-group", 0, 1, e => e.populate(() => new CurrentMergeGroup(), anyItem, STAR, LATE).arg(0, xsString, ONE, null));
            register("current-merge-key", 0, e => e.populate(() => new CurrentMergeKey(), BuiltInAtomicType.ANY_ATOMIC, STAR, LATE));
            register("current-output-uri", 0, e => e.populate(() => new CurrentOutputUri(), BuiltInAtomicType.ANY_URI, OPT, LATE));
            // The group number is a single xs:integer and the result is always a single xs:string.
            register("regex-group", 1, e => e.populate(() => new RegexGroup(), xsString, ONE, LATE).arg(0, BuiltInAtomicType.INTEGER, ONE, null));
            register("snapshot", 0, 1, e => e.populate(() => new SnapshotFn(), anyItem, STAR, LATE).arg(0, anyItem, STAR, EMPTY));
            register("stream-available", 1, e => e.populate(() => new StreamAvailable(), BuiltInAtomicType.BOOLEAN, ONE, LATE).arg(0, xsString, OPT, BooleanValue.FALSE));
            register("copy-of", 0, 1, e => e.populate(() => new CopyOfFn(), anyItem, STAR, LATE).arg(0, anyItem, STAR, EMPTY));
        }

        private static ItemType AnyNodeTest() => Saxon.Hej.type.gnode.AnyXNodeType.getInstance();
    }
}
