namespace Saxon.Hej.sxpath
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>
    /// A variable declared in an <see cref="IndependentContext"/> for use in free-standing XPath expressions.
    /// Its value is held in a slot of the expression's stack frame, set through
    /// <see cref="XPathDynamicContext.setVariable"/> or else taken from the default value.
    /// </summary>
    public sealed class XPathVariable : LocalBinding
    {
        private readonly StructuredQName name;
        private SequenceType requiredType = SequenceType.ANY_SEQUENCE;
        private GroundedValue defaultValue;
        private int slotNumber;

        private XPathVariable(StructuredQName name)
        {
            this.name = name;
        }

        public static XPathVariable make(StructuredQName name) => new XPathVariable(name);

        public StructuredQName getVariableQName() => name;

        public SequenceType getRequiredType() => requiredType;

        public void setRequiredType(SequenceType type)
        {
            requiredType = type;
        }

        /// <summary>The value the variable has when none is supplied, or null if one must be supplied.</summary>
        public GroundedValue getDefaultValue() => defaultValue;

        public void setDefaultValue(GroundedValue value)
        {
            defaultValue = value;
        }

        public int getLocalSlotNumber() => slotNumber;

        public void setSlotNumber(int slot)
        {
            slotNumber = slot;
        }

        public Sequence evaluateVariable(XPathContext context) => context.evaluateLocalVariable(slotNumber);

        public bool isGlobal() => false;

        public bool isAssignable() => false;

        public void setIndexedVariable()
        {
        }

        public bool isIndexedVariable() => false;
    }
}
