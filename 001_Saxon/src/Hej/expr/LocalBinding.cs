namespace Saxon.Hej.expr
{
    /// <summary>
    /// A binding of a local variable, whose value is held in a slot of the current stack frame.
    /// </summary>
    public interface LocalBinding : Binding
    {
        int getLocalSlotNumber();

        /// <summary>Note that the variable is the base of an indexed filter, so its value should be indexed.</summary>
        void setIndexedVariable();

        bool isIndexedVariable();
    }
}
