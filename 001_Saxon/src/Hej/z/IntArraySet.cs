using System;
using Saxon.Ejava.util;

namespace Saxon.Hej.z
{
    /// <summary>A mutable set of ints held as a sorted array: compact, and quick for small sets.</summary>
    public class IntArraySet : IntSet
    {
        /// <summary>
        /// Sorted ascending over [0, count) and free of duplicates; the binary searches in contains
        /// and add depend on both. Slots from count onward are spare capacity.
        /// </summary>
        private int[] contents;
        private int count;

        public IntArraySet()
        {
            contents = new int[4];
        }

        public IntArraySet(IntSet other)
        {
            // At least 4 slots, so the doubling in add never starts from zero.
            contents = new int[Math.Max(other.size(), 4)];
            IntIterator it = other.iterator();
            while (it.hasNext())
            {
                contents[count++] = it.next();
            }
            // The source may iterate in any order (a hash set does), so sort before any binary
            // search.
            Array.Sort(contents, 0, count);
        }

        public override int size()
        {
            return count;
        }

        public override bool contains(int value)
        {
            return Array.BinarySearch(contents, 0, count, value) >= 0;
        }

        public override bool add(int value)
        {
            int pos = Array.BinarySearch(contents, 0, count, value);
            if (pos >= 0)
            {
                return false;
            }
            // ~pos is the insertion point. Example: contents {2,5,9}, adding 7 gives pos 2; 9
            // moves to slot 3 and 7 goes in slot 2.
            pos = ~pos;
            if (count == contents.Length)
            {
                Array.Resize(ref contents, count * 2);
            }
            Array.Copy(contents, pos, contents, pos + 1, count - pos);
            contents[pos] = value;
            count++;
            return true;
        }

        public override IntIterator iterator()
        {
            return new IntArrayIterator(contents, count);
        }

        /// <summary>The union, sorted as this set is.</summary>
        public override IntSet union(IntSet other) => new IntArraySet(base.union(other));

        /// <summary>Iterates over the first <c>limit</c> entries of an int array.</summary>
        internal sealed class IntArrayIterator : IntIterator
        {
            private readonly int[] values;
            /// <summary>
            /// Entries at and past limit are spare capacity and are never returned.
            /// </summary>
            private readonly int limit;
            private int pos;

            public IntArrayIterator(int[] values, int limit)
            {
                this.values = values;
                this.limit = limit;
            }

            public bool hasNext()
            {
                return pos < limit;
            }

            public int next()
            {
                if (pos >= limit)
                {
                    throw new NoSuchElementException("No more integers in the iteration");
                }
                return values[pos++];
            }
        }
    }
}
