namespace Saxon.Hej.pattern
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.tree.iter;
    using Saxon.Hej.type;

    /// <summary>
    /// A pattern <c>P[E]</c> where P is not a simple step: an item matches if it matches P and the
    /// predicate E is true with the item as a singleton focus (a number is true if it equals 1).
    /// </summary>
    public class BasePatternWithPredicate : Pattern, PatternWithPredicate
    {
        private readonly Operand basePatternOp, predicateOp;

        public BasePatternWithPredicate(Pattern basePattern, Expression predicate)
        {
            basePatternOp = new Operand(this, basePattern, OperandRole.INSPECT);
            predicateOp = new Operand(this, predicate, FilterExpression.FILTER_PREDICATE);
        }

        public Pattern getBasePattern() => (Pattern)basePatternOp.getChildExpression();

        public Expression getPredicate() => predicateOp.getChildExpression();

        public override IEnumerable<Operand> operands() => new List<Operand> { basePatternOp, predicateOp };

        /// <summary>
        /// The predicate is evaluated only after the base pattern has matched, so it never sees
        /// items the base rejects.
        /// </summary>
        public override bool matches(Item item, XPathContext context) => getBasePattern().matches(item, context) && testPredicate(item, context);

        public override bool matchesBeneathAnchor(NodeInfo node, NodeInfo anchor, XPathContext context) =>
            getBasePattern().matchesBeneathAnchor(node, anchor, context) && testPredicate(node, context);

        private bool testPredicate(Item item, XPathContext context)
        {
            // A minor context is used so that changing the focus does not disturb the caller's
            // context.
            XPathContext c2 = context.newMinorContext();
            // Calling next() positions the focus on the item, so position() and last() are both 1
            // inside the predicate.
            c2.trackFocus(SingletonIterator.makeIterator(item)).next();
            // Position 1 is passed, so a numeric predicate such as [2] never matches here. The
            // parser rewrites positional predicates on sibling axes into a re-selection from the
            // parent.
            return FilterIterator.testPredicateValue(getPredicate().iterate(c2), 1, getPredicate());
        }

        public override UType getUType() => getBasePattern().getUType();

        public override ItemType getItemType() => getBasePattern().getItemType();

        public override int getFingerprint() => getBasePattern().getFingerprint();

        /// <summary>
        /// The predicate may navigate anywhere from the item, so this is never reported motionless,
        /// whatever the base pattern is.
        /// </summary>
        public override bool isMotionless() => false;

        public override Expression copy(RebindingMap rebindings)
        {
            BasePatternWithPredicate n = new BasePatternWithPredicate((Pattern)getBasePattern().copy(rebindings), getPredicate().copy(rebindings));
            n.setOriginalText(getOriginalText());
            ExpressionTool.copyLocationInfo(this, n);
            return n;
        }

        public override bool Equals(object other) =>
            other is BasePatternWithPredicate p && getBasePattern().isEqual(p.getBasePattern()) && getPredicate().isEqual(p.getPredicate());

        protected internal override int computeHashCode() => getBasePattern().GetHashCode() ^ getPredicate().GetHashCode();

        public override string toShortString() => getBasePattern().toShortString() + "[" + getPredicate().toShortString() + "]";

        public override void export(Saxon.Hej.trace.ExpressionPresenter @out)
        {
            @out.startElement("p.withPredicate", this);
            getBasePattern().export(@out);
            getPredicate().export(@out);
            @out.endElement();
        }
    }
}
