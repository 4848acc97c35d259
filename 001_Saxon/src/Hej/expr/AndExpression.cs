namespace Saxon.Hej.expr
{
    using Saxon.Hej.expr.parser;

    /// <summary>"A and B": false as soon as A is false, without evaluating B.</summary>
    public sealed class AndExpression : BooleanExpression
    {
        public AndExpression(Expression p0, Expression p1) : base(p0, OperatorSymbol.AND, p1)
        {
        }

        public override string getExpressionName() => "and";

        public override bool effectiveBooleanValue(XPathContext context)
        {
            // && short-circuits, so the right operand is never evaluated when the left is false,
            // and any error it would raise is never seen.
            return getLhsExpression().effectiveBooleanValue(context) && getRhsExpression().effectiveBooleanValue(context);
        }

        public override Expression copy(RebindingMap rebindings)
        {
            AndExpression a = new AndExpression(getLhsExpression().copy(rebindings), getRhsExpression().copy(rebindings));
            ExpressionTool.copyLocationInfo(this, a);
            // The copy keeps the retained static context as well as the location.
            a.setRetainedStaticContext(getRetainedStaticContext());
            return a;
        }
    }
}
