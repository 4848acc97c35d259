namespace Saxon.Hej.expr
{
    using Saxon.Hej.@event;
    using Saxon.Hej.om;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// let $x := SEQ return ACTION: binds the value of SEQ to a slot of the stack frame, then
    /// evaluates ACTION. The value is computed in full first, or on first use when lazy
    /// evaluation is needed (so that an error in a value never used is not raised).
    /// </summary>
    public class LetExpression : Assignation
    {
        private bool needsEagerEvaluation;
        private bool needsLazyEvaluation;

        public LetExpression() : base(OperandRole.SAME_FOCUS_ACTION)
        {
        }

        public override string getExpressionName() => "let";

        protected override bool mayBeUpdating(Operand operand) => operand == getActionOp();

        public override bool isVacuousExpression() => getAction().isVacuousExpression();

        /// <summary>Require the value to be computed before the action is evaluated (it is used on another thread).</summary>
        public void setNeedsEagerEvaluation(bool eager)
        {
            needsEagerEvaluation = eager;
            if (eager)
            {
                needsLazyEvaluation = false;
            }
        }

        /// <summary>Require the value to be computed only when, and if, the action reads it.</summary>
        public void setNeedsLazyEvaluation(bool lazy)
        {
            needsLazyEvaluation = lazy && !needsEagerEvaluation;
        }

        public bool isNeedsLazyEvaluation() => needsLazyEvaluation;

        /// <summary>The value to bind to the variable in the given context.</summary>
        public Sequence eval(XPathContext context)
        {
            if (needsLazyEvaluation)
            {
                return new LazyValue(getSequence(), context);
            }
            return isIndexedVariable() ? context.getConfiguration().obtainOptimizer().makeIndexedValue(getSequence().iterate(context))
                : ExpressionTool.eagerEvaluate(getSequence(), context);
        }

        private void bind(XPathContext context)
        {
            context.setLocalVariable(getLocalSlotNumber(), eval(context));
        }

        public override ItemType getItemType() => getAction().getItemType();

        protected internal override int computeCardinality() => getAction().getCardinality();

        public override int getImplementationMethod() => getAction().getImplementationMethod();

        public override Item evaluateItem(XPathContext context)
        {
            bind(context);
            return getAction().evaluateItem(context);
        }

        public override SequenceIterator iterate(XPathContext context)
        {
            bind(context);
            return getAction().iterate(context);
        }

        public override bool effectiveBooleanValue(XPathContext context)
        {
            bind(context);
            return getAction().effectiveBooleanValue(context);
        }

        public override void process(Outputter output, XPathContext context)
        {
            bind(context);
            getAction().process(output, context);
        }

        public override void evaluatePendingUpdates(XPathContext context, PendingUpdateList pul)
        {
            bind(context);
            collectUpdates(getAction(), context, pul);
        }

        public override Expression copy(RebindingMap rebindings)
        {
            LetExpression copy = new LetExpression();
            copy.needsEagerEvaluation = needsEagerEvaluation;
            copy.needsLazyEvaluation = needsLazyEvaluation;
            copyTo(copy, rebindings);
            return copy;
        }

        /// <summary>
        /// The value of an expression computed on first use, in a context with the focus of the one it
        /// was bound in and a copy of that context's local variables as they were then.
        /// </summary>
        private sealed class LazyValue : Sequence
        {
            private readonly Expression expression;
            private XPathContext savedContext;
            private GroundedValue value;

            internal LazyValue(Expression expression, XPathContext context)
            {
                this.expression = expression;
                XPathContextMajor c = context.newContext();
                StackFrame frame = context.getStackFrame();
                c.setStackFrame(frame.getStackFrameMap(), (Sequence[])frame.getStackFrameValues().Clone());
                savedContext = c;
            }

            private GroundedValue get()
            {
                if (value == null)
                {
                    value = ExpressionTool.eagerEvaluate(expression, savedContext);
                    savedContext = null;
                }
                return value;
            }

            public Item head() => get().head();

            public SequenceIterator iterate() => get().iterate();

            /// <summary>Already repeatable: the value, once computed, is kept.</summary>
            public Sequence makeRepeatable() => this;
        }
    }
}
