namespace Saxon.Hej.expr.sort
{
    using Saxon.Hej.expr;
    using Saxon.Hej.lib;
    using Saxon.Hej.value;

    /// <summary>Compares atomic values for ordering and for equality.</summary>
    public interface AtomicComparer
    {
        /// <summary>The collation used for strings, or null if none.</summary>
        StringCollator getCollator();

        /// <summary>Negative, zero or positive as a is less than, equal to or greater than b.</summary>
        int compareAtomicValues(AtomicValue a, AtomicValue b);

        bool comparesEqual(AtomicValue a, AtomicValue b);

        /// <summary>A string describing the comparer, for an exported package.</summary>
        string save();

        /// <summary>A comparer like this one that takes what it needs (the implicit timezone) from the dynamic context.</summary>
        AtomicComparer provideContext(XPathContext context);
    }
}
