namespace Saxon.Hej.pattern
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.type;

    /// <summary>
    /// A pattern <c>P/Q</c> or <c>P//Q</c>: a node matches if it matches the base pattern Q and its
    /// parent (or, for <c>//</c>, some ancestor) matches the upper pattern P.
    /// </summary>
    public class AncestorQualifiedPattern : Pattern
    {
        private readonly Operand basePatternOp, upperPatternOp;
        private readonly int upwardsAxis;

        /// <param name="upwardsAxis">AxisInfo.PARENT or AxisInfo.ANCESTOR</param>
        public AncestorQualifiedPattern(Pattern basePattern, Pattern upperPattern, int upwardsAxis)
        {
            basePatternOp = new Operand(this, basePattern, OperandRole.INSPECT);
            upperPatternOp = new Operand(this, upperPattern, OperandRole.INSPECT);
            this.upwardsAxis = upwardsAxis;
        }

        public Pattern getBasePattern() => (Pattern)basePatternOp.getChildExpression();

        public Pattern getUpperPattern() => (Pattern)upperPatternOp.getChildExpression();

        public int getUpwardsAxis() => upwardsAxis;

        public override IEnumerable<Operand> operands() => new List<Operand> { basePatternOp, upperPatternOp };

        /// <summary>
        /// Any item that is not a GNode never matches. The base pattern is tested first, so the
        /// upward walk only runs for items that already match it.
        /// </summary>
        public override bool matches(Item item, XPathContext context) =>
            item is GNode g && getBasePattern().matches(item, context) && upperMatches(g, (p, n) => p.matches(n, context));

        /// <summary>
        /// Ancestors that are not NodeInfo fail the upper test instead of being passed to
        /// matchesBeneathAnchor.
        /// </summary>
        public override bool matchesBeneathAnchor(NodeInfo node, NodeInfo anchor, XPathContext context) =>
            getBasePattern().matchesBeneathAnchor(node, anchor, context)
            && upperMatches(node, (p, n) => n is NodeInfo ni && p.matchesBeneathAnchor(ni, anchor, context));

        /// <summary>
        /// With PARENT, only the immediate parent is tested. With any other axis value, every
        /// ancestor up to the root is tried, stopping at the first match. A node with no parent
        /// never matches.
        /// </summary>
        private bool upperMatches(GNode node, global::System.Func<Pattern, GNode, bool> test)
        {
            Pattern upper = getUpperPattern();
            GNode p = node.getParent();
            if (upwardsAxis == AxisInfo.PARENT)
            {
                return p != null && test(upper, p);
            }
            for (; p != null; p = p.getParent())
            {
                if (test(upper, p))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Type, item type and fingerprint come from the base pattern alone. The matched item is
        /// the one the base pattern matches, and the upper pattern only constrains its ancestors.
        /// </summary>
        public override UType getUType() => getBasePattern().getUType();

        public override ItemType getItemType() => getBasePattern().getItemType();

        public override int getFingerprint() => getBasePattern().getFingerprint();

        public override bool isMotionless() => getBasePattern().isMotionless() && getUpperPattern().isMotionless();

        public override Expression copy(RebindingMap rebindings)
        {
            AncestorQualifiedPattern n = new AncestorQualifiedPattern((Pattern)getBasePattern().copy(rebindings), (Pattern)getUpperPattern().copy(rebindings), upwardsAxis);
            n.setOriginalText(getOriginalText());
            ExpressionTool.copyLocationInfo(this, n);
            return n;
        }

        public override bool Equals(object other) =>
            other is AncestorQualifiedPattern p && p.upwardsAxis == upwardsAxis && getBasePattern().isEqual(p.getBasePattern()) && getUpperPattern().isEqual(p.getUpperPattern());

        /// <summary>
        /// XOR is commutative, so the upper hash is shifted. Without the shift, P/Q and Q/P would
        /// hash the same.
        /// </summary>
        protected internal override int computeHashCode() => getBasePattern().GetHashCode() ^ (getUpperPattern().GetHashCode() << 1) ^ upwardsAxis;

        public override string toShortString() =>
            getUpperPattern().toShortString() + (upwardsAxis == AxisInfo.PARENT ? "/" : "//") + getBasePattern().toShortString();

        public override void export(Saxon.Hej.trace.ExpressionPresenter @out)
        {
            @out.startElement("p.withUpper", this);
            @out.emitAttribute("axis", AxisInfo.axisName[upwardsAxis]);
            getBasePattern().export(@out);
            getUpperPattern().export(@out);
            @out.endElement();
        }
    }
}
