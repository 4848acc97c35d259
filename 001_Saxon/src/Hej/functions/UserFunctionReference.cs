namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;

    /// <summary>
    /// A named function reference (f#n) to a user-defined function. It evaluates to the function item: the
    /// function bound to its binding slot in the current component if it has one (so that an overriding
    /// function is found), else the function it was bound to when compiled.
    /// </summary>
    public class UserFunctionReference : Expression, ComponentInvocation
    {
        private readonly SymbolicName.F name;
        private UserFunction function;
        private int bindingSlot = -1;

        public UserFunctionReference(UserFunction function)
        {
            this.function = function;
            name = new SymbolicName.F(function.getFunctionName(), function.getArity());
        }

        public UserFunctionReference(SymbolicName.F name)
        {
            this.name = name;
        }

        /// <summary>Bind the reference to the function it refers to.</summary>
        public void setFunction(UserFunction function)
        {
            this.function = function;
        }

        public Component getFixedTarget() => function?.getDeclaringComponent();

        public int getBindingSlot() => bindingSlot;

        public void setBindingSlot(int slot)
        {
            bindingSlot = slot;
        }

        public SymbolicName getSymbolicName() => name;

        public override string getExpressionName() => "ufRef";

        public override void export(Saxon.Hej.trace.ExpressionPresenter @out)
        {
            @out.startElement(getExpressionName(), this);
            @out.emitAttribute("name", name.getComponentName());
            @out.emitAttribute("arity", name.getArity().ToString());
            @out.endElement();
        }

        public override ItemType getItemType() => function?.getFunctionItemType() ?? (ItemType)AnyFunctionType.INSTANCE;

        protected internal override int computeCardinality() => StaticProperty.EXACTLY_ONE;

        public override int getImplementationMethod() => EVALUATE_METHOD;

        public override Item evaluateItem(XPathContext context) =>
            bindingSlot >= 0 ? (UserFunction)context.getTargetComponent(bindingSlot).getActor()
            : function ?? throw new XPathException("The function " + name + " has not been bound", "XPST0017", context);

        public override Expression copy(RebindingMap rebindings)
        {
            UserFunctionReference r = new UserFunctionReference(name) { function = function, bindingSlot = bindingSlot };
            ExpressionTool.copyLocationInfo(this, r);
            return r;
        }
    }
}
