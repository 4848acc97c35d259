namespace Saxon.Hej.pattern
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.type;

    /// <summary>A pattern <c>P1 except P2</c>: an item matches if it matches the first pattern and not the second.</summary>
    public class ExceptPattern : VennPattern
    {
        public ExceptPattern(Pattern p1, Pattern p2) : base(p1, p2)
        {
        }

        protected override string getOperatorName() => "except";

        /// <summary>
        /// The second pattern is evaluated only when the first matches.
        /// </summary>
        public override bool matches(Item item, XPathContext context) => getLHS().matches(item, context) && !getRHS().matches(item, context);

        public override bool matchesBeneathAnchor(NodeInfo node, NodeInfo anchor, XPathContext context) =>
            getLHS().matchesBeneathAnchor(node, anchor, context) && !getRHS().matchesBeneathAnchor(node, anchor, context);

        /// <summary>
        /// Except can only remove items from the first pattern's matches, never add any. So the
        /// type and fingerprint of the first pattern still hold for every match.
        /// </summary>
        public override UType getUType() => getLHS().getUType();

        public override int getFingerprint() => getLHS().getFingerprint();

        /// <summary>The priority of the first pattern.</summary>
        public override double getDefaultPriority() => getLHS().getDefaultPriority();

        public override Expression copy(RebindingMap rebindings)
        {
            ExceptPattern n = new ExceptPattern((Pattern)getLHS().copy(rebindings), (Pattern)getRHS().copy(rebindings));
            n.setOriginalText(getOriginalText());
            ExpressionTool.copyLocationInfo(this, n);
            return n;
        }
    }
}
