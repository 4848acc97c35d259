namespace Saxon.Hej.expr
{
    using Saxon.Hej.om;

    /// <summary>The items of its base sequence from a fixed position (1-based) onwards, like subsequence(E, n).</summary>
    public class TailExpression : UnaryExpression
    {
        public override string getStreamerName() => "TailExpression";

        private readonly int start;

        public TailExpression(Expression @base, int start) : base(@base)
        {
            this.start = start;
        }

        protected override OperandRole getOperandRole() => OperandRole.SAME_FOCUS_ACTION;

        public override string getExpressionName() => "tail";

        public override void export(Saxon.Hej.trace.ExpressionPresenter @out) =>
            exportElement(@out, new (string, string)[] { ("start", start.ToString()) }, ("arg", getBaseExpression()));

        public int getStart() => start;

        /// <summary>
        /// A start of 1 or less skips nothing, so the base cardinality stands. Any larger start may
        /// skip every item, so an empty result becomes possible.
        /// </summary>
        protected internal override int computeCardinality() =>
            start <= 1 ? getBaseExpression().getCardinality() : getBaseExpression().getCardinality() | StaticProperty.ALLOWS_ZERO;

        public override SequenceIterator iterate(XPathContext context)
        {
            SequenceIterator iter = getBaseExpression().iterate(context);
            // This skips start - 1 items and stops early if the base runs out. For example, a
            // start of 3 over (a, b, c, d) skips a and b, leaving c and d.
            for (int i = 1; i < start && iter.next() != null; i++)
            {
            }
            // The base's own iterator is returned, positioned after the skipped items.
            return iter;
        }

        public override Expression copy(RebindingMap rebindings)
        {
            TailExpression t = new TailExpression(getBaseExpression().copy(rebindings), start);
            ExpressionTool.copyLocationInfo(this, t);
            return t;
        }

        public override bool Equals(object other) => base.Equals(other) && ((TailExpression)other).start == start;

        protected internal override int computeHashCode() => base.computeHashCode() ^ start;

        public override string toShortString() => "tail(" + getBaseExpression().toShortString() + ", " + start + ")";
    }
}
