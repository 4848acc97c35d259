namespace Saxon.Hej.trace
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;

    /// <summary>
    /// Wraps the body of a component (a function or template) so that, when the execution is traced, the
    /// trace listener is told when the evaluation of the component starts and ends.
    /// </summary>
    public class ComponentTracer : UnaryExpression
    {
        private readonly Traceable component;

        public ComponentTracer(Traceable component, Expression body) : base(body)
        {
            this.component = component;
            ExpressionTool.copyLocationInfo(body, this);
        }

        /// <summary>The traced component.</summary>
        public Traceable getChild() => component;

        protected override OperandRole getOperandRole() => OperandRole.SAME_FOCUS_ACTION;

        public override string getExpressionName() => "traceComponent";

        public override int getImplementationMethod() => ITERATE_METHOD;

        public override SequenceIterator iterate(XPathContext context) => TraceExpression.traced(context, component, getBaseExpression());

        public override Expression copy(RebindingMap rebindings) => new ComponentTracer(component, getBaseExpression().copy(rebindings));
    }
}
