namespace Saxon.Hej.expr
{
    using System.Collections.Generic;
    using Saxon.Hej.type;

    /// <summary>
    /// An expression with a single operand, typically a wrapper that checks, converts or sorts
    /// the value of its base expression. By default its type and properties are those of the base.
    /// </summary>
    public abstract class UnaryExpression : Expression
    {
        private readonly Operand operand;

        protected UnaryExpression(Expression p0)
        {
            operand = new Operand(this, p0, getOperandRole());
            ExpressionTool.copyLocationInfo(p0, this);
        }

        /// <summary>The role the base expression plays.</summary>
        protected abstract OperandRole getOperandRole();

        public Expression getBaseExpression() => operand.getChildExpression();

        public void setBaseExpression(Expression child)
        {
            operand.setChildExpression(child);
        }

        public Operand getOperand() => operand;

        public override IEnumerable<Operand> operands() => operandList(operand);

        public override ItemType getItemType() => getBaseExpression().getItemType();

        protected internal override int computeCardinality() => getBaseExpression().getCardinality();

        protected internal override int computeSpecialProperties() => getBaseExpression().getSpecialProperties();

        public override bool Equals(object other)
        {
            return other != null && other.GetType() == GetType()
                && getBaseExpression().isEqual(((UnaryExpression)other).getBaseExpression());
        }

        protected internal override int computeHashCode() => GetType().GetHashCode() * 31 + getBaseExpression().GetHashCode();

        public override string toShortString() => getExpressionName() + "(" + getBaseExpression().toShortString() + ")";
    }
}
