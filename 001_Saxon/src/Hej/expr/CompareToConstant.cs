namespace Saxon.Hej.expr
{
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.expr.sort;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>A value comparison of a single operand with a constant held directly, avoiding a comparer per evaluation.</summary>
    public abstract class CompareToConstant : UnaryExpression, ComparisonExpression
    {
        protected OperatorSymbol @operator;

        protected CompareToConstant(Expression p0, OperatorSymbol op) : base(p0)
        {
            @operator = op;
        }

        protected override OperandRole getOperandRole() => OperandRole.SINGLE_ATOMIC;

        public Expression getLhsExpression() => getBaseExpression();

        public abstract Expression getRhsExpression();

        public OperatorSymbol getSingletonOperator() => @operator;

        /// <summary>
        /// Codepoint collation, matching the codepoint comparison used by the string subclass.
        /// </summary>
        public AtomicComparer getAtomicComparer() => new GenericAtomicComparer(CodepointCollator.getInstance(), ValueComparison.LANGUAGE_VERSION, null);

        public StringCollator getStringCollator() => CodepointCollator.getInstance();

        /// <summary>
        /// Untyped operands are never converted to the constant's type.
        /// </summary>
        public bool convertsUntypedToOther() => false;

        public override ItemType getItemType() => BuiltInAtomicType.BOOLEAN;

        protected internal override int computeCardinality() => StaticProperty.EXACTLY_ONE;

        protected internal override int computeSpecialProperties() => 0;

        public override int getImplementationMethod() => EVALUATE_METHOD;

        public override Item evaluateItem(XPathContext context) => BooleanValue.get(effectiveBooleanValue(context));

        /// <summary>Whether a comparison result c (negative, zero, positive) satisfies the operator.</summary>
        protected bool interpret(int c)
        {
            // c is only tested against zero, so any negative or positive magnitude works.
            switch (@operator)
            {
                case OperatorSymbol.FEQ: return c == 0;
                case OperatorSymbol.FNE: return c != 0;
                case OperatorSymbol.FLT: return c < 0;
                case OperatorSymbol.FLE: return c <= 0;
                case OperatorSymbol.FGT: return c > 0;
                // Any operator not listed above, FGE included, is treated as "greater than or
                // equal". Example: c = 0 gives true here.
                default: return c >= 0;
            }
        }

        public override bool Equals(object other) => base.Equals(other) && ((CompareToConstant)other).@operator == @operator;

        /// <summary>
        /// The operator is mixed into the hash because Equals compares it too.
        /// </summary>
        protected internal override int computeHashCode() => base.computeHashCode() ^ (int)@operator;
    }
}
