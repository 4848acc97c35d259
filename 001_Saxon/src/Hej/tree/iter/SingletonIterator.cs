namespace Saxon.Hej.tree.iter
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;

    /// <summary>An iterator over a sequence of exactly one item.</summary>
    public class SingletonIterator : LookaheadIterator, LastPositionFinder, GroundedIterator
    {
        private readonly Item item;
        private bool gone;

        /// <summary>
        /// Protected so that callers go through makeIterator, which turns a null item into the
        /// empty iterator rather than an iterator that returns null.
        /// </summary>
        protected SingletonIterator(Item value)
        {
            item = value;
        }

        /// <summary>An iterator over the item, or over the empty sequence if the item is null.</summary>
        public static SequenceIterator makeIterator(Item item)
        {
            if (item == null)
            {
                return EmptyIterator.INSTANCE;
            }
            return new SingletonIterator(item);
        }

        public Item next()
        {
            if (gone)
            {
                return null;
            }
            gone = true;
            return item;
        }

        public bool supportsHasNext() => true;

        public bool hasNext() => !gone;

        public bool supportsGetLength() => true;

        public int getLength() => 1;

        public Item getValue() => item;

        public bool isActuallyGrounded() => true;

        public GroundedValue materialize() => item;

        /// <summary>
        /// What is still to be read: the item until next has returned it, then the empty sequence.
        /// </summary>
        public GroundedValue getResidue() => gone ? (GroundedValue)Saxon.Hej.value.EmptySequence.INSTANCE : item;
    }
}
