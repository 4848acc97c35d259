namespace Saxon.Hej.expr
{
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>
    /// A local variable declared outside any expression tree (for example, one supplied to a
    /// dynamically compiled XPath expression), held in a slot of the stack frame.
    /// </summary>
    public class LocalVariableBinding : LocalBinding
    {
        private readonly StructuredQName variableName;
        private readonly SequenceType requiredType;
        private int slotNumber;
        private bool indexedVariable;

        public LocalVariableBinding(StructuredQName name, SequenceType type)
        {
            variableName = name;
            requiredType = type;
        }

        public StructuredQName getVariableQName() => variableName;

        public SequenceType getRequiredType() => requiredType;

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
            indexedVariable = true;
        }

        public bool isIndexedVariable() => indexedVariable;
    }
}
