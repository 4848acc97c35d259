namespace Saxon.Hej.tree.iter
{
    using Saxon.Hej.om;

    /// <summary>An iterator that can tell whether there is a next item without consuming it.</summary>
    public interface LookaheadIterator : SequenceIterator
    {
        /// <summary>True if <c>hasNext()</c> can be called on this iterator.</summary>
        bool supportsHasNext() => true;

        bool hasNext();
    }
}
