namespace Saxon.Hej.tree.iter
{
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>An iterator over a single atomic value.</summary>
    public class SingleAtomicIterator : SingletonIterator, AtomicIterator
    {
        protected SingleAtomicIterator(AtomicValue value) : base(value)
        {
        }

        /// <summary>An iterator over the value, or over the empty sequence if it is null.</summary>
        public static AtomicIterator makeIterator(AtomicValue item)
        {
            if (item == null)
            {
                return EmptyIterator.INSTANCE;
            }
            return new SingleAtomicIterator(item);
        }

        public new AtomicValue next() => (AtomicValue)base.next();
    }
}
