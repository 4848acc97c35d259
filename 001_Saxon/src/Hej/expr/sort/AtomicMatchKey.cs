namespace Saxon.Hej.expr.sort
{
    using Saxon.Hej.value;

    /// <summary>
    /// A value used as a key in hash lookups of atomic values (grouping, distinct values, indexes):
    /// two keys are Equal exactly when the values they stand for are equal under the rules in use.
    /// </summary>
    public interface AtomicMatchKey
    {
        /// <summary>An atomic value standing for the key.</summary>
        AtomicValue asAtomic();
    }
}
