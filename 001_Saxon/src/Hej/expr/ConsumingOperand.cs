namespace Saxon.Hej.expr
{
    using Saxon.Hej.@event;
    using Saxon.Hej.om;

    /// <summary>
    /// Marks the operand of an expression that consumes a streamed input when that operand is
    /// evaluated by a feed of its own: its value is then the one the feed buffered and left on the
    /// stack frame. Evaluated in the ordinary way it is its operand.
    /// </summary>
    public sealed class ConsumingOperand : UnaryExpression
    {
        public ConsumingOperand(Expression subExpression) : base(subExpression)
        {
        }

        protected override OperandRole getOperandRole() => OperandRole.SAME_FOCUS_ACTION;

        public override string getExpressionName() => "consume";

        public override int getImplementationMethod() => getBaseExpression().getImplementationMethod();

        public override Item evaluateItem(XPathContext context) =>
            context.getStackFrame().popDynamicValue() is Sequence buffered ? buffered.head() : getBaseExpression().evaluateItem(context);

        public override SequenceIterator iterate(XPathContext context) =>
            context.getStackFrame().popDynamicValue()?.iterate() ?? getBaseExpression().iterate(context);

        public override void process(Outputter output, XPathContext context) => SequenceTool.supply(iterate(context), output.append);

        public override Expression copy(RebindingMap rebindings)
        {
            ConsumingOperand c = new ConsumingOperand(getBaseExpression().copy(rebindings));
            ExpressionTool.copyLocationInfo(this, c);
            return c;
        }
    }
}
