namespace Saxon.Hej.style
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>
    /// The declaration of a variable or parameter in a stylesheet, as seen by the references to it
    /// found while its scope is compiled: its name and declared type, and the references, fixed up
    /// to the compiled binding (a LetExpression, LocalParam, GlobalVariable, ...) once it exists.
    /// </summary>
    public class SourceBinding
    {
        private readonly XSLGeneralVariable sourceElement;
        private StructuredQName name;
        private SequenceType declaredType;
        private GroundedValue constantValue;
        private Binding compiledBinding;
        private readonly List<BindingReference> references = new List<BindingReference>();

        public SourceBinding(XSLGeneralVariable sourceElement)
        {
            this.sourceElement = sourceElement;
        }

        public XSLGeneralVariable getSourceElement() => sourceElement;

        public StructuredQName getVariableQName() => name;

        public void setVariableQName(StructuredQName name)
        {
            this.name = name;
        }

        /// <summary>The type of the as attribute, or null if there is none.</summary>
        public SequenceType getDeclaredType() => declaredType;

        public void setDeclaredType(SequenceType type)
        {
            declaredType = type;
        }

        /// <summary>The value of a static variable, known at compile time; null otherwise.</summary>
        public GroundedValue getConstantValue() => constantValue;

        public void setConstantValue(GroundedValue value)
        {
            constantValue = value;
        }

        public bool isGlobal() => sourceElement.isGlobal();

        /// <summary>Note a reference to the variable; it is fixed up now if the binding is already compiled.</summary>
        public void registerReference(BindingReference reference)
        {
            references.Add(reference);
            if (declaredType != null || constantValue != null)
            {
                reference.setStaticType(declaredType ?? SequenceType.ANY_SEQUENCE, constantValue, 0);
            }
            if (compiledBinding != null)
            {
                reference.fixup(compiledBinding);
            }
        }

        /// <summary>Bind all the references, past and future, to the compiled binding.</summary>
        public void fixupReferences(Binding binding)
        {
            compiledBinding = binding;
            foreach (BindingReference r in references)
            {
                r.fixup(binding);
            }
        }
    }
}
