namespace Saxon.Hej.ma.zeno
{
    using System.Collections.Generic;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>A sequence held in a ZenoChain, so that appending and concatenating share structure instead of copying.</summary>
    public class ZenoSequence : SequenceExtent
    {
        private readonly ZenoChain<Item> chain;

        public ZenoSequence() : this(new ZenoChain<Item>()) { }

        public ZenoSequence(ZenoChain<Item> chain)
        {
            this.chain = chain;
        }

        /// <summary>A new sequence with the item added at the end; this one is unchanged.</summary>
        public ZenoSequence append(Item item) => new ZenoSequence(chain.add(item));

        /// <summary>
        /// Out-of-range positions, including negative ones, give null rather than an exception.
        /// </summary>
        public override Item itemAt(int n) => n >= 0 && n < chain.size() ? chain.get(n) : null;

        public override int getLength() => chain.size();

        public override SequenceIterator iterate() => new ChainIterator(chain.GetEnumerator());

        public override IEnumerable<Item> asIterable() => chain;

        public override GroundedValue subsequence(int start, int length)
        {
            // A negative start shortens the length by the same amount: start -2, length 5 selects
            // positions 0 to 2.
            if (start < 0)
            {
                length += start;
                start = 0;
            }
            // Comparing against size - start avoids computing start + length, which would overflow
            // for a length such as int.MaxValue.
            int end = length > chain.size() - start ? chain.size() : start + length;
            // An empty range, including a start at or past the end, gives EmptySequence rather
            // than an empty ZenoSequence.
            return end <= start ? EmptySequence.INSTANCE : new ZenoSequence(chain.subList(start, end));
        }

        private sealed class ChainIterator : SequenceIterator
        {
            private readonly IEnumerator<Item> items;

            public ChainIterator(IEnumerator<Item> items)
            {
                this.items = items;
            }

            /// <summary>
            /// Null signals the end of the sequence.
            /// </summary>
            public Item next() => items.MoveNext() ? items.Current : null;
        }
    }
}
