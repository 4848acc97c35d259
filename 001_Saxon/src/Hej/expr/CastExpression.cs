namespace Saxon.Hej.expr
{
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>"E cast as T": converts the atomized value of E to the atomic type T; an invalid value is FORG0001 (or the error of the conversion).</summary>
    public sealed class CastExpression : CastingExpression
    {
        public CastExpression(Expression source, AtomicType target, bool allowEmpty) : base(source, target, allowEmpty)
        {
        }

        public override string getExpressionName() => "cast";

        public override void export(Saxon.Hej.trace.ExpressionPresenter @out) =>
            exportElement(@out, new (string, string)[] {("as", getTargetType().getEQName()), ("flags", allowsEmpty() ? "e" : "")}, ("arg", getBaseExpression()));

        public override ItemType getItemType() => getTargetType();

        /// <summary>
        /// When the empty sequence is allowed, the result may be empty; otherwise it is exactly one
        /// item.
        /// </summary>
        protected internal override int computeCardinality() => allowsEmpty() ? StaticProperty.ALLOWS_ZERO_OR_ONE : StaticProperty.EXACTLY_ONE;

        public override int getImplementationMethod() => EVALUATE_METHOD;

        public override Item evaluateItem(XPathContext context)
        {
            AtomicValue value = atomizedOperand(context);
            if (value == null)
            {
                // An empty operand gives an empty result.
                return null;
            }
            try
            {
                return converterFor(value, context).convert(value).asAtomic();
            }
            catch (XPathException e)
            {
                // Errors from the conversion take this expression's location through
                // maybeWithLocation.
                throw e.maybeWithLocation(getLocation());
            }
        }

        public override Expression copy(RebindingMap rebindings)
        {
            CastExpression c = new CastExpression(getBaseExpression().copy(rebindings), getTargetType(), allowsEmpty());
            ExpressionTool.copyLocationInfo(this, c);
            return c;
        }
    }
}
