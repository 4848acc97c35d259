namespace Saxon.Hej.expr.sort
{
    using Saxon.Hej.value;

    /// <summary>Decides whether two atomic values match, as a comparer does for equality.</summary>
    public interface AtomicMatcher
    {
        bool matches(AtomicValue a, AtomicValue b);
    }
}
