namespace Saxon.Hej.pattern
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.type;

    /// <summary>A pattern <c>P1 | P2</c>: an item matches if it matches either pattern.</summary>
    public class UnionPattern : VennPattern
    {
        public UnionPattern(Pattern p1, Pattern p2) : base(p1, p2)
        {
        }

        protected override string getOperatorName() => "union";

        public override bool matches(Item item, XPathContext context) => getLHS().matches(item, context) || getRHS().matches(item, context);

        public override bool matchesBeneathAnchor(NodeInfo node, NodeInfo anchor, XPathContext context) =>
            getLHS().matchesBeneathAnchor(node, anchor, context) || getRHS().matchesBeneathAnchor(node, anchor, context);

        public override UType getUType() => getLHS().getUType().union(getRHS().getUType());

        public override int getFingerprint()
        {
            int f = getLHS().getFingerprint();
            return f == getRHS().getFingerprint() ? f : -1;
        }

        /// <summary>The higher of the two priorities (a template rule normally splits a union into one rule per branch).</summary>
        public override double getDefaultPriority() => global::System.Math.Max(getLHS().getDefaultPriority(), getRHS().getDefaultPriority());

        public override Expression copy(RebindingMap rebindings)
        {
            UnionPattern n = new UnionPattern((Pattern)getLHS().copy(rebindings), (Pattern)getRHS().copy(rebindings));
            n.setOriginalText(getOriginalText());
            ExpressionTool.copyLocationInfo(this, n);
            return n;
        }
    }
}
