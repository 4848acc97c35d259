namespace Saxon.Hej.expr
{
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// A static call on a user-defined function. The call may be made before the function is known (it is
    /// then bound by name later, with setFunction); the arguments are coerced to the parameter types.
    /// </summary>
    public class UserFunctionCall : FunctionCall, ComponentInvocation
    {
        private StructuredQName name;
        private UserFunction function;
        private bool beingInlined;
        private int bindingSlot = -1;

        public void setFunctionName(StructuredQName name)
        {
            this.name = name;
        }

        public override StructuredQName getFunctionName() => name ?? function?.getFunctionName();

        /// <summary>Bind the call to the function it calls.</summary>
        public void setFunction(UserFunction function)
        {
            this.function = function;
        }

        public UserFunction getFunction() => function;

        public override UserFunction getTargetFunction(XPathContext context) =>
            bindingSlot >= 0 ? (UserFunction)getTargetComponent(context).getActor() : function;

        /// <summary>The component of the function called: the one bound to the call's binding slot in the current component, if it has one, else the function's own.</summary>
        public Component getTargetComponent(XPathContext context) =>
            bindingSlot >= 0 ? context.getTargetComponent(bindingSlot) : function.getDeclaringComponent();

        public Component getFixedTarget() => function?.getDeclaringComponent();

        public int getBindingSlot() => bindingSlot;

        public void setBindingSlot(int slot)
        {
            bindingSlot = slot;
        }

        public SymbolicName getSymbolicName() => new SymbolicName.F(getFunctionName(), getArity());

        /// <summary>True while the call is being replaced by the function body, so that it is not inlined again meanwhile.</summary>
        public bool isBeingInlined() => beingInlined;

        public void setBeingInlined(bool inlined)
        {
            beingInlined = inlined;
        }

        public override string getExpressionName() => "ufCall";

        public override void export(Saxon.Hej.trace.ExpressionPresenter @out) => exportCall(@out);

        public override ItemType getItemType() => function?.getResultType().getPrimaryType() ?? AnyItemType.INSTANCE;

        protected internal override int computeCardinality() => function?.getResultType().getCardinality() ?? StaticProperty.ALLOWS_ZERO_OR_MORE;

        public override int getIntrinsicDependencies() => StaticProperty.DEPENDS_ON_USER_FUNCTIONS;

        /// <summary>After optimizing the arguments, the optimizer may replace the call by the function body.</summary>
        public override Expression optimize(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
        {
            optimizeChildren(visitor, contextInfo);
            return visitor.obtainOptimizer().tryInlineFunctionCall(this, visitor, contextInfo);
        }

        /// <summary>Type-check the arguments, then coerce each to the declared type of its parameter.</summary>
        public override Expression typeCheck(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
        {
            typeCheckChildren(visitor, contextInfo);
            for (int i = 0; function != null && i < getArity(); i++)
            {
                int n = i;
                setArg(i, new TypeChecker().staticTypeCheck(getArg(i), function.getArgumentType(i),
                    () => new RoleDiagnostic(RoleDiagnostic.FUNCTION, getFunctionName().getDisplayName(), n), visitor));
            }
            return this;
        }

        /// <summary>A call on a function declared %updating is an updating expression.</summary>
        public override bool isUpdatingExpression() => function != null && function.getAnnotations().includes(query.Annotation.UPDATING);

        /// <summary>Evaluate the body of the updating function for its changes, with the arguments in a new stack frame.</summary>
        public override void evaluatePendingUpdates(XPathContext context, PendingUpdateList pul)
        {
            Sequence[] args = evaluateArguments(context);
            XPathContextMajor c = context.newCleanContext();
            c.setStackFrame(function.getStackFrameMap() ?? new SlotManager(args.Length), args);
            collectUpdates(function.getBody(), c, pul);
        }

        public override Expression copy(RebindingMap rebindings)
        {
            Expression[] args = copyArguments(rebindings);
            UserFunctionCall c = new UserFunctionCall();
            c.name = name;
            c.function = function;
            c.bindingSlot = bindingSlot;
            c.setArguments(args);
            ExpressionTool.copyLocationInfo(this, c);
            return c;
        }
    }
}
