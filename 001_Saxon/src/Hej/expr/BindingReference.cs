namespace Saxon.Hej.expr
{
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>An expression or instruction that refers to a variable binding and is fixed up to it once the binding is known.</summary>
    public interface BindingReference
    {
        /// <summary>Record the type, constant value (or null) and special properties known of the bound value.</summary>
        void setStaticType(SequenceType type, GroundedValue constantValue, int properties);

        void fixup(Binding binding);
    }
}
