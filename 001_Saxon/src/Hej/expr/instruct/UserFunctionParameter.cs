namespace Saxon.Hej.expr.instruct
{
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>A parameter of a user-defined or inline function: a local variable whose value the caller puts in its slot.</summary>
    public class UserFunctionParameter : LocalBinding
    {
        private StructuredQName variableQName;
        private SequenceType requiredType = SequenceType.ANY_SEQUENCE;
        private int slotNumber;
        private bool indexed;
        private trans.FunctionStreamability functionStreamability = trans.FunctionStreamability.UNCLASSIFIED;

        public StructuredQName getVariableQName() => variableQName;

        public void setVariableQName(StructuredQName name)
        {
            variableQName = name;
        }

        /// <summary>The parameter name for display: a lexical QName.</summary>
        public string getVariableName() => variableQName.getDisplayName();

        public SequenceType getRequiredType() => requiredType;

        public void setRequiredType(SequenceType type)
        {
            requiredType = type;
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
            indexed = true;
        }

        public bool isIndexedVariable() => indexed;

        /// <summary>The declared streamability of the function, held on its first parameter (the one that may be streamed).</summary>
        public trans.FunctionStreamability getFunctionStreamability() => functionStreamability;

        public void setFunctionStreamability(trans.FunctionStreamability ability)
        {
            functionStreamability = ability;
        }
    }
}
