namespace Saxon.Hej.expr
{
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>"E castable as T": true if "E cast as T" would succeed.</summary>
    public sealed class CastableExpression : CastingExpression
    {
        public CastableExpression(Expression source, AtomicType target, bool allowEmpty) : base(source, target, allowEmpty)
        {
        }

        public override string getExpressionName() => "castable";

        public override void export(Saxon.Hej.trace.ExpressionPresenter @out) =>
            exportElement(@out, new (string, string)[] {("as", getTargetType().getEQName()), ("flags", allowsEmpty() ? "e" : "")}, ("arg", getBaseExpression()));

        public override ItemType getItemType() => BuiltInAtomicType.BOOLEAN;

        protected internal override int computeCardinality() => StaticProperty.EXACTLY_ONE;

        public override int getImplementationMethod() => EVALUATE_METHOD;

        public override Item evaluateItem(XPathContext context) => BooleanValue.get(effectiveBooleanValue(context));

        public override bool effectiveBooleanValue(XPathContext context)
        {
            AtomicValue value;
            Converter c;
            try
            {
                value = atomizedOperand(context);
                if (value == null)
                {
                    // An empty operand counts as castable here.
                    return true;
                }
                c = converterFor(value, context);
            }
            catch (XPathException e) when (e.isTypeError())
            {
                return false;
            }
            // The conversion is outside the try: a failed cast shows as a ValidationFailure
            // result, and an exception thrown by convert propagates.
            return !(c.convert(value) is ValidationFailure);
        }

        public override Expression copy(RebindingMap rebindings)
        {
            CastableExpression c = new CastableExpression(getBaseExpression().copy(rebindings), getTargetType(), allowsEmpty());
            ExpressionTool.copyLocationInfo(this, c);
            return c;
        }
    }
}
