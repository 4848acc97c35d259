namespace Saxon.Hej.expr.sort
{
    using Saxon.Hej.om;

    /// <summary>
    /// An iterator over the groups formed by xsl:for-each-group: next() delivers the first item of
    /// each group in turn (the context item for the group), and the current group and grouping
    /// key are available while it is processed.
    /// </summary>
    public interface GroupIterator : SequenceIterator
    {
        /// <summary>The grouping key of the current group, or null for group-starting-with and group-ending-with.</summary>
        AtomicSequence getCurrentGroupingKey();

        /// <summary>The items of the current group.</summary>
        GroundedValue currentGroup();
    }
}
