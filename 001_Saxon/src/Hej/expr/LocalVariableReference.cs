namespace Saxon.Hej.expr
{
    using Saxon.Hej.om;

    /// <summary>A reference to a local variable, whose value is read from a slot of the current stack frame.</summary>
    public class LocalVariableReference : VariableReference
    {
        public LocalVariableReference(StructuredQName name) : base(name)
        {
        }

        public LocalVariableReference(LocalBinding binding) : base(binding)
        {
        }

        public override void fixup(Binding newBinding)
        {
            if (newBinding != null && !(newBinding is LocalBinding))
            {
                throw new System.ArgumentException("A local variable reference must be bound to a local binding");
            }
            base.fixup(newBinding);
        }

        public override LocalBinding getBinding() => (LocalBinding)binding;

        public override Sequence evaluateVariable(XPathContext c)
        {
            return constantValue ?? c.evaluateLocalVariable(getBinding().getLocalSlotNumber());
        }

        public override Expression copy(RebindingMap rebindings)
        {
            LocalBinding b = binding == null ? null : (LocalBinding)(rebindings.get(binding) ?? binding);
            LocalVariableReference copy = b == null ? new LocalVariableReference(getVariableName()) : new LocalVariableReference(b);
            copyPropertiesTo(copy);
            return copy;
        }
    }
}
