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

        /// <summary>The value in the variable's slot; XPDY0002 if none has been supplied (a variable declared to an XPath context, left unbound).</summary>
        public override Sequence evaluateVariable(XPathContext c)
        {
            return constantValue ?? c.evaluateLocalVariable(getBinding().getLocalSlotNumber())
                ?? throw new trans.XPathException("No value has been supplied for the variable $" + getVariableName().getDisplayName(), "XPDY0002", c);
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
