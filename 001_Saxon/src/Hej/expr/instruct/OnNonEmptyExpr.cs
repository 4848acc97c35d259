namespace Saxon.Hej.expr.instruct
{
    using Saxon.Hej.@event;
    using Saxon.Hej.om;

    /// <summary>Wraps the content of xsl:on-non-empty: evaluated by its enclosing ConditionalBlock only if something else in the block yields a significant item. Evaluated on its own it yields its content.</summary>
    public class OnNonEmptyExpr : UnaryExpression
    {
        public OnNonEmptyExpr(Expression @base) : base(@base)
        {
        }

        protected override OperandRole getOperandRole() => OperandRole.SAME_FOCUS_ACTION;

        public override string getExpressionName() => "onNonEmpty";

        public override string getStreamerName() => "OnNonEmpty";

        public override int getImplementationMethod() => getBaseExpression().getImplementationMethod();

        public override Item evaluateItem(XPathContext context) => getBaseExpression().evaluateItem(context);

        public override SequenceIterator iterate(XPathContext context) => getBaseExpression().iterate(context);

        public override void process(Outputter output, XPathContext context)
        {
            getBaseExpression().process(output, context);
        }

        public override Expression copy(RebindingMap rebindings)
        {
            OnNonEmptyExpr copy = new OnNonEmptyExpr(getBaseExpression().copy(rebindings));
            ExpressionTool.copyLocationInfo(this, copy);
            return copy;
        }
    }
}
