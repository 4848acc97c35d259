namespace Saxon.Hej.type
{
    using Saxon.Hej.value;

    /// <summary>The outcome of a conversion: either an AtomicValue or a ValidationFailure.</summary>
    public interface ConversionResult
    {
        /// <summary>The value converted to; throws a ValidationException if the conversion failed.</summary>
        AtomicValue asAtomic();
    }
}
