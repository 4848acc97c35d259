namespace Saxon.Hej.tree.iter
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>Iterators over a slice of an array of items.</summary>
    public static class ArrayIterator
    {
        /// <summary>An iterator over the items at positions start (inclusive) to end (exclusive) of an array.</summary>
        public class Of<T> : LookaheadIterator, LastPositionFinder, GroundedIterator where T : Item
        {
            private readonly T[] items;
            private readonly int start;
            private readonly int end;
            private int index;

            /// <summary>
            /// Covers the whole array.
            /// </summary>
            public Of(T[] items) : this(items, 0, items.Length)
            {
            }

            /// <summary>
            /// Requires 0 &lt;= start &lt;= end &lt;= items.Length; the bounds are not checked
            /// here.
            /// </summary>
            public Of(T[] items, int start, int end)
            {
                this.items = items;
                this.start = start;
                this.end = end;
                index = start;
            }

            public virtual Item next()
            {
                // Past the end every further call keeps returning null.
                if (index >= end)
                {
                    return null;
                }
                return items[index++];
            }

            public bool supportsHasNext() => true;

            public virtual bool hasNext() => index < end;

            public bool supportsGetLength() => true;

            /// <summary>
            /// The whole slice, however many items have already been read.
            /// </summary>
            public virtual int getLength() => end - start;

            public bool isActuallyGrounded() => true;

            /// <summary>
            /// Materialize starts at start and the residue at the read position; with start 1, end
            /// 4 and two items read, materialize holds items 1 to 3 and the residue item 3 alone.
            /// </summary>
            public virtual GroundedValue materialize() => slice(start);

            public virtual GroundedValue getResidue() => slice(index);

            private GroundedValue slice(int from)
            {
                List<T> list = new List<T>(end - from);
                for (int i = from; i < end; i++)
                {
                    list.Add(items[i]);
                }
                return SequenceExtent.makeSequenceExtent(list);
            }
        }
    }
}
