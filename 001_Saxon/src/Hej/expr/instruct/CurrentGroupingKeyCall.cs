namespace Saxon.Hej.expr.instruct
{
    using Saxon.Hej.expr.sort;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;

    /// <summary>A call on current-grouping-key(): the key of the group being processed by the innermost xsl:for-each-group (group-by or group-adjacent).</summary>
    public class CurrentGroupingKeyCall : Expression
    {
        public override string getExpressionName() => "currentGroupingKey";

        public override ItemType getItemType() => BuiltInAtomicType.ANY_ATOMIC;

        /// <summary>
        /// The key is an AtomicSequence and may hold several values, hence zero or more.
        /// </summary>
        protected internal override int computeCardinality() => StaticProperty.ALLOWS_ZERO_OR_MORE;

        public override int getIntrinsicDependencies() => StaticProperty.DEPENDS_ON_CURRENT_GROUP;

        public override SequenceIterator iterate(XPathContext context)
        {
            // If no group iterator is active, or it supplies no key, the call fails with XTDE1071
            // rather than yielding an empty sequence.
            AtomicSequence key = context.getCurrentGroupIterator()?.getCurrentGroupingKey()
                ?? throw new XPathException("There is no current grouping key", "XTDE1071", getLocation());
            return key.iterate();
        }

        public override Expression copy(RebindingMap rebindings)
        {
            CurrentGroupingKeyCall c = new CurrentGroupingKeyCall();
            ExpressionTool.copyLocationInfo(this, c);
            return c;
        }
    }
}
