namespace Saxon.Hej.expr.sort
{
    using Saxon.Hej.value;

    /// <summary>Sorting and grouping of atomic values, where every NaN counts as equal to every other.</summary>
    public static class AtomicSortComparer
    {
        /// <summary>The one key shared by all NaN values (DoubleValue.NaN, whose Equals holds for any NaN).</summary>
        public static readonly AtomicMatchKey COLLATION_KEY_NaN = DoubleValue.NaN;
    }
}
