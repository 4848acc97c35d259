namespace Saxon.Hej.expr
{
    using Saxon.Hej.om;
    using Saxon.Hej.tree.iter;

    /// <summary>An iterator over the items of a base iterator at 1-based positions min to max inclusive.</summary>
    public class SubsequenceIterator : SequenceIterator
    {
        private readonly SequenceIterator @base;
        private int position;
        private readonly int min;
        private readonly int max;

        private SubsequenceIterator(SequenceIterator @base, int min, int max)
        {
            this.@base = @base;
            this.min = min;
            this.max = max;
        }

        /// <summary>The items at positions min..max (1-based, inclusive); min below 1 counts as 1, max below min gives nothing.</summary>
        public static SequenceIterator make(SequenceIterator @base, int min, int max)
        {
            if (min < 1)
            {
                min = 1;
            }
            if (max < min)
            {
                @base.close();
                return EmptyIterator.getInstance();
            }
            return new SubsequenceIterator(@base, min, max);
        }

        public Item next()
        {
            while (position < max)
            {
                Item item = @base.next();
                if (item == null)
                {
                    position = max;
                    return null;
                }
                if (++position >= min)
                {
                    return item;
                }
            }
            @base.close();
            return null;
        }

        public void close()
        {
            @base.close();
        }
    }
}
