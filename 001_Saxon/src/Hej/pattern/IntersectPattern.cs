namespace Saxon.Hej.pattern
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.type;

    /// <summary>A pattern <c>P1 intersect P2</c>: an item matches if it matches both patterns.</summary>
    public class IntersectPattern : VennPattern
    {
        public IntersectPattern(Pattern p1, Pattern p2) : base(p1, p2)
        {
        }

        protected override string getOperatorName() => "intersect";

        public override bool matches(Item item, XPathContext context) => getLHS().matches(item, context) && getRHS().matches(item, context);

        public override bool matchesBeneathAnchor(NodeInfo node, NodeInfo anchor, XPathContext context) =>
            getLHS().matchesBeneathAnchor(node, anchor, context) && getRHS().matchesBeneathAnchor(node, anchor, context);

        /// <summary>
        /// A match must satisfy both patterns, so its type lies in the intersection of the two.
        /// </summary>
        public override UType getUType() => getLHS().getUType().intersection(getRHS().getUType());

        /// <summary>
        /// -1 means no single name. Every match satisfies both sides, so if the first has none, the
        /// second's name still holds. For example, * intersect para takes para's fingerprint.
        /// </summary>
        public override int getFingerprint()
        {
            int f = getLHS().getFingerprint();
            return f != -1 ? f : getRHS().getFingerprint();
        }

        /// <summary>The priority of the first pattern.</summary>
        public override double getDefaultPriority() => getLHS().getDefaultPriority();

        public override Expression copy(RebindingMap rebindings)
        {
            IntersectPattern n = new IntersectPattern((Pattern)getLHS().copy(rebindings), (Pattern)getRHS().copy(rebindings));
            n.setOriginalText(getOriginalText());
            ExpressionTool.copyLocationInfo(this, n);
            return n;
        }
    }
}
