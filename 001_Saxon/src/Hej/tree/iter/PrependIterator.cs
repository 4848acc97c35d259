namespace Saxon.Hej.tree.iter
{
    using Saxon.Hej.om;

    /// <summary>Delivers one item followed by the items of another iterator.</summary>
    public class PrependIterator : SequenceIterator
    {
        private Item start;
        private readonly SequenceIterator @base;

        public PrependIterator(Item start, SequenceIterator @base)
        {
            this.start = start;
            this.@base = @base;
        }

        public Item next()
        {
            if (start != null)
            {
                Item first = start;
                // Cleared so the first item is given only once; with a null start the base items
                // come straight away.
                start = null;
                return first;
            }
            return @base.next();
        }

        public void close()
        {
            // The start item needs no release, so closing only forwards to the base iterator.
            @base.close();
        }
    }
}
