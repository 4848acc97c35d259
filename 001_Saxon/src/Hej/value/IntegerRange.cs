namespace Saxon.Hej.value
{
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.trans;
    using Saxon.Hej.tree.iter;

    /// <summary>
    /// A sequence of consecutive integers start, start+step, ... up to end (down to end for a
    /// negative step), held without materializing the items; the result of "M to N".
    /// </summary>
    public sealed class IntegerRange : GroundedValue
    {
        private readonly long start;
        private readonly long step;
        private readonly long end;

        /// <summary>The range start..end with the given (non-zero) step; empty if end lies before start in the step's direction.</summary>
        public IntegerRange(long start, long step, long end)
        {
            // A zero step would never reach the end.
            if (step == 0)
            {
                throw new XPathException("The step of an integer range must not be zero", "FOAR0002");
            }
            // Bounds the item count so the int casts in getLength stay in range. An empty range
            // gives a negative quotient and passes.
            if ((end - start) / step >= int.MaxValue)
            {
                throw new XPathException("The integer range " + start + " to " + end + " has too many items", "XPDY0130");
            }
            this.start = start;
            this.step = step;
            this.end = end;
        }

        public long getStart() => start;

        public long getStep() => step;

        public long getEnd() => end;

        /// <summary>
        /// For example, 1 step 2 to 6 gives 5/2+1 = 3 items (1, 3, 5), and 10 step -3 to 1 gives
        /// 9/3+1 = 4 items (10, 7, 4, 1).
        /// </summary>
        public int getLength() => step > 0 ? (end < start ? 0 : (int)((end - start) / step) + 1) : (end > start ? 0 : (int)((start - end) / -step) + 1);

        /// <summary>
        /// An index outside the range gives null, which RangeIterator uses as its end marker.
        /// </summary>
        public Item itemAt(int n) => n >= 0 && n < getLength() ? Int64Value.makeIntegerValue(start + n * step) : null;

        public GroundedValue subsequence(int from, int length)
        {
            int size = getLength();
            // A negative start shortens the length. For example, from -2 with length 5 becomes
            // from 0 with length 3.
            if (from < 0)
            {
                length += from;
                from = 0;
            }
            if (length > size - from)
            {
                length = size - from;
            }
            if (length <= 0)
            {
                return EmptySequence.INSTANCE;
            }
            long first = start + from * step;
            // A single item is returned as the value itself. A longer result ends exactly on a
            // step of the original range.
            return length == 1 ? (GroundedValue)Int64Value.makeIntegerValue(first) : new IntegerRange(first, step, first + (length - 1) * step);
        }

        public SequenceIterator iterate() => new RangeIterator(this);

        public UnicodeString getUnicodeStringValue() => SequenceTool.getStringValue(this);

        private sealed class RangeIterator : GroundedIterator
        {
            private readonly IntegerRange range;
            private int position;

            public RangeIterator(IntegerRange range)
            {
                this.range = range;
            }

            /// <summary>
            /// Past the end, itemAt gives null, so the iteration stops.
            /// </summary>
            public Item next() => range.itemAt(position++);

            public GroundedValue materialize() => range;

            /// <summary>
            /// The items not yet returned by next.
            /// </summary>
            public GroundedValue getResidue() => position == 0 ? range : range.subsequence(position, int.MaxValue);
        }
    }
}
