using Saxon.Hej.value;

namespace Saxon.Hej.type
{
    /// <summary>The outcome of a conversion: either an AtomicValue or a ValidationFailure.</summary>
    public interface ConversionResult
    {
        /// <summary>The value converted to; throws a ValidationException if the conversion failed.</summary>
        AtomicValue asAtomic();
    }
}
