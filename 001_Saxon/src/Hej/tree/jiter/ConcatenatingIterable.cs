namespace Saxon.Hej.tree.jiter
{
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>The items of one enumerable followed by those of another.</summary>
    public class ConcatenatingIterable<T> : IEnumerable<T>
    {
        private readonly IEnumerable<T> first;
        private readonly IEnumerable<T> second;

        public ConcatenatingIterable(IEnumerable<T> first, IEnumerable<T> second)
        {
            this.first = first;
            this.second = second;
        }

        /// <summary>
        /// The second enumerable is handed over as a factory, so its enumerator is not made here.
        /// Each call starts a fresh pair, so the iterable can be walked again.
        /// </summary>
        public IEnumerator<T> GetEnumerator() => new ConcatenatingIterator<T>(first.GetEnumerator(), () => second.GetEnumerator());

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
