namespace Saxon.Hej.expr
{
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;

    /// <summary>Compares a single number with an integer constant; NaN is unequal to it and neither less nor greater. An empty operand gives false.</summary>
    public sealed class CompareToIntegerConstant : CompareToConstant
    {
        private readonly long comparand;

        public CompareToIntegerConstant(Expression operand, OperatorSymbol op, long comparand) : base(operand, op)
        {
            this.comparand = comparand;
        }

        public long getComparand() => comparand;

        /// <summary>
        /// A new literal is built on every call.
        /// </summary>
        public override Expression getRhsExpression() => Literal.makeLiteral(Int64Value.makeIntegerValue(comparand), this);

        public override string getExpressionName() => "compareToInt";

        public override void export(Saxon.Hej.trace.ExpressionPresenter @out) =>
            exportElement(@out, new (string, string)[] {("op", BinaryExpression.operatorName(@operator)), ("val", comparand.ToString())}, ("arg", getBaseExpression()));

        public override bool effectiveBooleanValue(XPathContext context)
        {
            Item item = getBaseExpression().evaluateItem(context);
            if (item == null)
            {
                // An empty operand gives false for every operator, ne included.
                return false;
            }
            if (!(item is NumericValue n))
            {
                // Only numeric items are accepted; untyped or string items raise XPTY0004 as a
                // type error.
                throw new XPathException("Cannot compare " + Err.depict(item) + " with an integer", "XPTY0004", getLocation()).asTypeError();
            }
            // NaN makes only "ne" true. Example: NaN lt 5, NaN eq 5 and NaN ge 5 are all false,
            // while NaN ne 5 is true.
            return n.isNaN() ? @operator == OperatorSymbol.FNE : interpret(n.compareTo(comparand));
        }

        public override Expression copy(RebindingMap rebindings)
        {
            CompareToIntegerConstant c = new CompareToIntegerConstant(getBaseExpression().copy(rebindings), @operator, comparand);
            ExpressionTool.copyLocationInfo(this, c);
            return c;
        }

        public override bool Equals(object other) => base.Equals(other) && ((CompareToIntegerConstant)other).comparand == comparand;

        protected internal override int computeHashCode() => base.computeHashCode() ^ comparand.GetHashCode();
    }
}
