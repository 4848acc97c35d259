namespace Saxon.Hej.om
{
    using Saxon.Hej.expr;

    /// <summary>
    /// An iterator that maintains the focus: the current item (the context item) and its position
    /// (from one); the length of the sequence gives the value of <c>last()</c>.
    /// </summary>
    public interface FocusIterator : SequenceIterator, LastPositionFinder
    {
        /// <summary>The item most recently returned by <c>next()</c>, or null before the start and after the end.</summary>
        Item current();

        /// <summary>The position of the current item, from one; 0 before the start, -1 after the end.</summary>
        int position();
    }
}
