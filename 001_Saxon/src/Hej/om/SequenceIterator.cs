namespace Saxon.Hej.om
{
    /// <summary>
    /// A pull iterator over the items of a sequence. <c>next()</c> returns null at the end, and
    /// goes on returning null once it has done so.
    /// </summary>
    public interface SequenceIterator
    {
        /// <summary>The next item, or null if there are no more.</summary>
        Item next();

        /// <summary>Releases any resources held; called when the caller stops before the end.</summary>
        void close()
        {
        }

        /// <summary>Called when no more items will be read; by default the same as <c>close()</c>.</summary>
        void discharge()
        {
            close();
        }
    }
}
