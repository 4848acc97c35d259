namespace Saxon.Hej.expr
{
    using Saxon.Hej.om;

    /// <summary>
    /// Applies an item mapping function to each item of a sequence, delivering the results in
    /// order and dropping the items the function maps to null.
    /// </summary>
    public class ItemMappingIterator : SequenceIterator
    {
        private readonly SequenceIterator @base;
        private readonly ItemMappingFunction action;

        public ItemMappingIterator(SequenceIterator @base, ItemMappingFunction action)
        {
            this.@base = @base;
            this.action = action;
        }

        public virtual Item next()
        {
            Item item;
            while ((item = @base.next()) != null)
            {
                Item mapped = action.mapItem(item);
                if (mapped != null)
                {
                    return mapped;
                }
            }
            return null;
        }

        public virtual void close()
        {
            @base.close();
        }

        public virtual void discharge()
        {
            @base.discharge();
        }
    }
}
