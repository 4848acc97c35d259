namespace Saxon.Hej.expr
{
    using Saxon.Hej.om;

    /// <summary>
    /// Applies a mapping function to each item of a sequence and delivers the concatenation of
    /// the resulting sequences (a flat map).
    /// </summary>
    public class MappingIterator : SequenceIterator
    {
        private readonly SequenceIterator @base;
        private readonly MappingFunction action;
        private SequenceIterator results;

        public MappingIterator(SequenceIterator @base, MappingFunction action)
        {
            this.@base = @base;
            this.action = action;
        }

        public static SequenceIterator map(SequenceIterator @base, MappingFunction action)
        {
            return new MappingIterator(@base, action);
        }

        public virtual Item next()
        {
            while (true)
            {
                // results holds the sequence for the current base item. When it runs out it is
                // dropped and the next base item is mapped.
                if (results != null)
                {
                    Item nextItem = results.next();
                    if (nextItem != null)
                    {
                        return nextItem;
                    }
                    results = null;
                }
                Item item = @base.next();
                if (item == null)
                {
                    return null;
                }
                // If the function returns null, results stays null and the loop moves to the next
                // base item, so null counts as an empty mapping.
                results = action.map(item);
            }
        }

        public virtual void close()
        {
            // Closes the inner sequence in progress, if any, and then the base.
            results?.close();
            @base.close();
        }
    }
}
