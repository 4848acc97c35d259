namespace Saxon.Hej.trace
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.tree.iter;

    /// <summary>
    /// Wraps an expression (as a code injector puts it in the tree) so that, when the execution is traced,
    /// the trace listener is told when the evaluation of the expression starts and ends.
    /// </summary>
    public class TraceExpression : UnaryExpression
    {
        public TraceExpression(Expression child) : base(child)
        {
            ExpressionTool.copyLocationInfo(child, this);
        }

        /// <summary>The traced expression.</summary>
        public Traceable getChild() => getBaseExpression();

        protected override OperandRole getOperandRole() => OperandRole.SAME_FOCUS_ACTION;

        public override string getExpressionName() => "trace";

        public override int getImplementationMethod() => ITERATE_METHOD;

        public override SequenceIterator iterate(XPathContext context) => traced(context, getBaseExpression(), getBaseExpression());

        /// <summary>The value of the expression, evaluated between the listener's enter and leave events for info if the execution is traced.</summary>
        internal static SequenceIterator traced(XPathContext context, Traceable info, Expression body)
        {
            lib.TraceListener listener = context.getController()?.isTracing() == true ? context.getController().getTraceListener() : null;
            if (listener == null)
            {
                return body.iterate(context);
            }
            listener.enter(info, new Dictionary<string, object>(), context);
            try
            {
                return ExpressionTool.eagerEvaluate(body, context).iterate();
            }
            finally
            {
                listener.leave(info);
            }
        }

        public override Expression copy(RebindingMap rebindings) => new TraceExpression(getBaseExpression().copy(rebindings));
    }
}
