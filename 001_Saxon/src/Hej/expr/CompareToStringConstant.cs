namespace Saxon.Hej.expr
{
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.value;

    /// <summary>Compares the string value of a single item with a string constant by Unicode codepoints. An empty operand gives false.</summary>
    public sealed class CompareToStringConstant : CompareToConstant
    {
        private readonly UnicodeString comparand;

        public CompareToStringConstant(Expression operand, OperatorSymbol op, UnicodeString comparand) : base(operand, op)
        {
            this.comparand = comparand;
        }

        public UnicodeString getComparand() => comparand;

        public override Expression getRhsExpression() => new StringLiteral(comparand);

        public override string getExpressionName() => "compareToString";

        public override void export(Saxon.Hej.trace.ExpressionPresenter @out) =>
            exportElement(@out, new (string, string)[] {("op", BinaryExpression.operatorName(@operator)), ("val", comparand.ToString())}, ("arg", getBaseExpression()));

        public override bool effectiveBooleanValue(XPathContext context)
        {
            Item item = getBaseExpression().evaluateItem(context);
            // Any item is compared by its string value, so a number or node raises no type error.
            // An empty operand gives false, even for ne.
            return item != null && interpret(item.getUnicodeStringValue().compareTo(comparand));
        }

        public override Expression copy(RebindingMap rebindings)
        {
            CompareToStringConstant c = new CompareToStringConstant(getBaseExpression().copy(rebindings), @operator, comparand);
            ExpressionTool.copyLocationInfo(this, c);
            return c;
        }

        /// <summary>
        /// Comparands match by value, and the hash below uses the same value.
        /// </summary>
        public override bool Equals(object other) => base.Equals(other) && ((CompareToStringConstant)other).comparand.Equals(comparand);

        protected internal override int computeHashCode() => base.computeHashCode() ^ comparand.GetHashCode();
    }
}
