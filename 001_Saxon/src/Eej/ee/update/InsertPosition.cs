namespace Saxon.Eej.ee.update
{
    /// <summary>
    /// Enumeration of possible positions in document order when performing an insert operation
    /// </summary>
    public enum InsertPosition
    {
        /// <summary>
        /// BEFORE and AFTER insert as siblings of the target node, while FIRST, LAST and INTO
        /// insert as its children.
        /// </summary>
        BEFORE,
        AFTER,
        FIRST,
        LAST,
        INTO
    }
}
