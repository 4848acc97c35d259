namespace Saxon.Hej.expr
{
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>
    /// The declaration of a variable (local or global, parameter or range variable) to which
    /// variable references are bound.
    /// </summary>
    public interface Binding
    {
        StructuredQName getVariableQName();

        /// <summary>The declared type of the variable.</summary>
        SequenceType getRequiredType();

        /// <summary>The value of the variable in the given dynamic context.</summary>
        Sequence evaluateVariable(XPathContext context);

        bool isGlobal();

        /// <summary>True if the value can be changed after it is first bound (saxon:assign).</summary>
        bool isAssignable();
    }
}
