namespace Saxon.Hej.pattern
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.type;

    /// <summary>The common base of the patterns combining two patterns with union, intersect or except.</summary>
    public abstract class VennPattern : Pattern
    {
        protected readonly Operand p1, p2;

        protected VennPattern(Pattern p1, Pattern p2)
        {
            // Both operands are only inspected. Neither side sets a focus for the other.
            this.p1 = new Operand(this, p1, OperandRole.INSPECT);
            this.p2 = new Operand(this, p2, OperandRole.INSPECT);
        }

        public Pattern getLHS() => (Pattern)p1.getChildExpression();

        public Pattern getRHS() => (Pattern)p2.getChildExpression();

        public override IEnumerable<Operand> operands() => new List<Operand> { p1, p2 };

        /// <summary>The operator between the two patterns: "union", "intersect" or "except".</summary>
        protected abstract string getOperatorName();

        /// <summary>
        /// The item type follows from the UType, which each subclass computes for its own operator.
        /// </summary>
        public override ItemType getItemType() => getUType().toItemType();

        public override bool isMotionless() => getLHS().isMotionless() && getRHS().isMotionless();

        /// <summary>
        /// The runtime types must be the same, so a union and an intersect of the same operands are
        /// not equal. Operand order matters too: "a union b" is not equal to "b union a".
        /// </summary>
        public override bool Equals(object other) =>
            other != null && other.GetType() == GetType() && getLHS().isEqual(((VennPattern)other).getLHS()) && getRHS().isEqual(((VennPattern)other).getRHS());

        /// <summary>
        /// The operator name is part of the hash, and the RHS hash is shifted, so swapped operands
        /// usually hash differently. This matches the order-sensitive Equals.
        /// </summary>
        protected internal override int computeHashCode() => getOperatorName().GetHashCode() ^ getLHS().GetHashCode() ^ (getRHS().GetHashCode() << 1);

        public override string toShortString() => getLHS().toShortString() + " " + getOperatorName() + " " + getRHS().toShortString();

        public override void export(Saxon.Hej.trace.ExpressionPresenter @out)
        {
            @out.startElement("p.venn", this);
            @out.emitAttribute("op", getOperatorName());
            getLHS().export(@out);
            getRHS().export(@out);
            @out.endElement();
        }
    }
}
