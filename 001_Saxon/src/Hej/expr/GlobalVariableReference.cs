namespace Saxon.Hej.expr
{
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;

    /// <summary>A reference to a global variable or parameter, bound directly or through a binding slot of the current component.</summary>
    public class GlobalVariableReference : VariableReference, ComponentInvocation
    {
        /// <summary>
        /// -1 means no binding slot, and the variable is reached through its binding.
        /// </summary>
        private int bindingSlot = -1;

        public GlobalVariableReference(StructuredQName name) : base(name)
        {
        }

        public GlobalVariableReference(GlobalVariable variable) : base(variable)
        {
        }

        public Component getFixedTarget() => (binding as GlobalVariable)?.getDeclaringComponent();

        public int getBindingSlot() => bindingSlot;

        public override string getExpressionName() => "gVarRef";

        public void setBindingSlot(int slot)
        {
            bindingSlot = slot;
        }

        public SymbolicName getSymbolicName() => new SymbolicName(StandardNames.XSL_VARIABLE, getVariableName());

        public override Sequence evaluateVariable(XPathContext c)
        {
            // A constant value takes precedence over both the slot and the binding.
            if (constantValue != null)
            {
                return constantValue;
            }
            if (bindingSlot >= 0)
            {
                // The slot selects a component of the current target; its actor is taken as a
                // GlobalVariable.
                return ((GlobalVariable)c.getTargetComponent(bindingSlot).getActor()).evaluateVariable(c);
            }
            return binding.evaluateVariable(c);
        }

        public override Expression copy(RebindingMap rebindings)
        {
            // An unbound reference is copied by name only.
            GlobalVariableReference copy = binding == null ? new GlobalVariableReference(getVariableName())
                : new GlobalVariableReference((GlobalVariable)binding);
            copy.bindingSlot = bindingSlot;
            copyPropertiesTo(copy);
            return copy;
        }
    }
}
