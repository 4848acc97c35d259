namespace Saxon.Hej.tree.iter
{
    using Saxon.Hej.om;

    /// <summary>Adds lookahead to an iterator that lacks it by reading one item ahead.</summary>
    public class LookaheadIteratorImpl : LookaheadIterator
    {
        private readonly SequenceIterator @base;
        private Item nextItem;

        private LookaheadIteratorImpl(SequenceIterator @base)
        {
            this.@base = @base;
            nextItem = @base.next();
        }

        /// <summary>The iterator itself if it supports lookahead, else a wrapper that does.</summary>
        public static LookaheadIterator makeLookaheadIterator(SequenceIterator iter) =>
            iter is LookaheadIterator la && la.supportsHasNext() ? la : new LookaheadIteratorImpl(iter);

        public bool hasNext() => nextItem != null;

        public Item next()
        {
            Item current = nextItem;
            if (current != null)
            {
                nextItem = @base.next();
            }
            return current;
        }

        public void close()
        {
            @base.close();
        }
    }
}
