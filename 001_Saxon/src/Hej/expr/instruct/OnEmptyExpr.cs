namespace Saxon.Hej.expr.instruct
{
    using Saxon.Hej.@event;
    using Saxon.Hej.om;

    /// <summary>Wraps the content of xsl:on-empty: evaluated by its enclosing ConditionalBlock only if everything else in the block yields nothing significant. Evaluated on its own it yields its content.</summary>
    public class OnEmptyExpr : UnaryExpression
    {
        public OnEmptyExpr(Expression @base) : base(@base)
        {
        }

        protected override OperandRole getOperandRole() => OperandRole.SAME_FOCUS_ACTION;

        public override string getExpressionName() => "onEmpty";

        public override string getStreamerName() => "OnEmpty";

        public override int getImplementationMethod() => getBaseExpression().getImplementationMethod();

        public override Item evaluateItem(XPathContext context) => getBaseExpression().evaluateItem(context);

        public override SequenceIterator iterate(XPathContext context) => getBaseExpression().iterate(context);

        public override void process(Outputter output, XPathContext context)
        {
            getBaseExpression().process(output, context);
        }

        public override Expression copy(RebindingMap rebindings)
        {
            OnEmptyExpr copy = new OnEmptyExpr(getBaseExpression().copy(rebindings));
            ExpressionTool.copyLocationInfo(this, copy);
            return copy;
        }
    }
}
