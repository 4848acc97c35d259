using System;
using Saxon.Ejava.util;

namespace Saxon.Hej.z
{
    /// <summary>A mutable set of ints held as sorted, disjoint, non-adjacent ranges: compact when members run in sequence.</summary>
    public class IntRangeSet : IntSet
    {
        /// <summary>
        /// Ranges are [startPoints[k], endPoints[k]] for k below used, sorted by start and
        /// separated by at least one missing value; both arrays keep the same length. count is the
        /// number of members, not of ranges.
        /// </summary>
        private int[] startPoints = new int[4];
        private int[] endPoints = new int[4];
        private int used;
        private int count;

        public override int size()
        {
            return count;
        }

        public override bool contains(int value)
        {
            int i = rangeAtOrBefore(value);
            return i >= 0 && value <= endPoints[i];
        }

        // Index of the last range starting at or before value, or -1.
        private int rangeAtOrBefore(int value)
        {
            // Example: starts {1,10} and value 5: the search returns ~1, giving range 0; value 0
            // gives -1.
            int pos = Array.BinarySearch(startPoints, 0, used, value);
            return pos >= 0 ? pos : ~pos - 1;
        }

        public override bool add(int value)
        {
            int i = rangeAtOrBefore(value);
            if (i >= 0 && value <= endPoints[i])
            {
                return false;
            }
            // Every path below adds exactly one member.
            count++;
            bool joinsBelow = i >= 0 && endPoints[i] == value - 1;
            bool joinsAbove = i + 1 < used && startPoints[i + 1] == value + 1;
            // Example: ranges [1..3] and [5..8]; adding 4 fuses them into [1..8] and removes the
            // upper range.
            if (joinsBelow && joinsAbove)
            {
                endPoints[i] = endPoints[i + 1];
                Array.Copy(startPoints, i + 2, startPoints, i + 1, used - i - 2);
                Array.Copy(endPoints, i + 2, endPoints, i + 1, used - i - 2);
                used--;
            }
            else if (joinsBelow)
            {
                endPoints[i] = value;
            }
            else if (joinsAbove)
            {
                startPoints[i + 1] = value;
            }
            else
            {
                // Neither neighbour touches the value, so it becomes a new one-value range after
                // range i, or at index 0 when i is -1.
                if (used == startPoints.Length)
                {
                    Array.Resize(ref startPoints, used * 2);
                    Array.Resize(ref endPoints, used * 2);
                }
                Array.Copy(startPoints, i + 1, startPoints, i + 2, used - i - 1);
                Array.Copy(endPoints, i + 1, endPoints, i + 2, used - i - 1);
                startPoints[i + 1] = value;
                endPoints[i + 1] = value;
                used++;
            }
            return true;
        }

        public override IntIterator iterator()
        {
            return new RangeIterator(this);
        }

        private sealed class RangeIterator : IntIterator
        {
            private readonly IntRangeSet set;
            private int range;
            /// <summary>
            /// long, so stepping past the end of a range ending at int.MaxValue cannot overflow.
            /// </summary>
            private long nextValue;

            public RangeIterator(IntRangeSet set)
            {
                this.set = set;
                nextValue = set.used > 0 ? set.startPoints[0] : 0;
            }

            public bool hasNext()
            {
                return range < set.used;
            }

            public int next()
            {
                if (range >= set.used)
                {
                    throw new NoSuchElementException("No more integers in the iteration");
                }
                int result = (int)nextValue;
                // Compares the value just returned with the range end, then moves to the next
                // range's start. Example: ranges [1..2] and [5..5] yield 1, 2, 5.
                if (nextValue++ == set.endPoints[range] && ++range < set.used)
                {
                    nextValue = set.startPoints[range];
                }
                return result;
            }
        }
    }
}
