namespace Saxon.Hej.expr
{
    using Saxon.Hej.om;

    /// <summary>
    /// An argument that a function call leaves out, standing for the default value the function
    /// declares for it; it evaluates to that default, and lets the function see that the argument was
    /// not supplied.
    /// </summary>
    public sealed class DefaultedArgumentExpression : UnaryExpression
    {
        public DefaultedArgumentExpression(Expression defaultValue) : base(defaultValue) { }

        protected override OperandRole getOperandRole() => OperandRole.SAME_FOCUS_ACTION;

        public override string getExpressionName() => "defaultedArgument";

        public override Item evaluateItem(XPathContext context) => getBaseExpression().evaluateItem(context);

        public override SequenceIterator iterate(XPathContext context) => getBaseExpression().iterate(context);

        public override Expression copy(RebindingMap rebindings) =>
            new DefaultedArgumentExpression(getBaseExpression().copy(rebindings));
    }
}
