namespace Saxon.Hej.tree.iter
{
    using System.Collections;
    using System.Collections.Generic;
    using Saxon.Hej.om;

    /// <summary>The items of a sequence iterator as an enumerable, which can be enumerated only once.</summary>
    public class IterableSequenceIterator<T> : IEnumerable<T> where T : Item
    {
        private readonly SequenceIterator iterator;

        public IterableSequenceIterator(SequenceIterator iterator)
        {
            this.iterator = iterator;
        }

        public IEnumerator<T> GetEnumerator()
        {
            Item item;
            while ((item = iterator.next()) != null)
            {
                yield return (T)item;
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
