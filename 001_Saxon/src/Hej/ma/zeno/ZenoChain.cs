namespace Saxon.Hej.ma.zeno
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Immutable;

    /// <summary>
    /// A persistent list: every update returns a new chain and leaves this one unchanged; the two
    /// share the unchanged parts of their balanced tree, so add, prepend, get and subList cost
    /// O(log n) and concat O(m log n).
    /// </summary>
    public sealed class ZenoChain<T> : IEnumerable<T>
    {
        private readonly ImmutableList<T> items;

        public ZenoChain() : this(ImmutableList<T>.Empty) { }

        private ZenoChain(ImmutableList<T> items)
        {
            this.items = items;
        }

        public ZenoChain<T> add(T item) => new ZenoChain<T>(items.Add(item));

        public ZenoChain<T> addAll(IEnumerable<T> more) =>
            more is ZenoChain<T> z ? concat(z) : new ZenoChain<T>(items.AddRange(more));

        public ZenoChain<T> prepend(T item) => new ZenoChain<T>(items.Insert(0, item));

        public ZenoChain<T> concat(ZenoChain<T> other) =>
            items.IsEmpty ? other : other.items.IsEmpty ? this : new ZenoChain<T>(items.AddRange(other.items));

        /// <summary>The item at position n (from zero); ArgumentOutOfRangeException when out of range.</summary>
        public T get(int n) => items[n];

        /// <summary>The items from position start (inclusive) to end (exclusive).</summary>
        public ZenoChain<T> subList(int start, int end) => new ZenoChain<T>(items.GetRange(start, end - start));

        public int size() => items.Count;

        public bool isEmpty() => items.IsEmpty;

        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
