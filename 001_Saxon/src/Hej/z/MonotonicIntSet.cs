using System;
using Saxon.Ejava.lang;

namespace Saxon.Hej.z
{
    /// <summary>A mutable set of ints that are added in ascending order, held as a sorted array.</summary>
    public class MonotonicIntSet : IntSet
    {
        private int[] contents = new int[4];
        private int count;

        public override int size()
        {
            return count;
        }

        public override bool contains(int value)
        {
            return Array.BinarySearch(contents, 0, count, value) >= 0;
        }

        /// <summary>Adds a value no smaller than any already present; adding the largest again does nothing.</summary>
        public override bool add(int value)
        {
            if (count > 0)
            {
                int last = contents[count - 1];
                if (value == last)
                {
                    return false;
                }
                if (value < last)
                {
                    throw new IllegalArgumentException("Values must be added in ascending order: " + value + " follows " + last);
                }
            }
            if (count == contents.Length)
            {
                Array.Resize(ref contents, count * 2);
            }
            contents[count++] = value;
            return true;
        }

        public override IntIterator iterator()
        {
            return new IntArraySet.IntArrayIterator(contents, count);
        }

        /// <summary>A mutable copy that iterates in ascending order, as this set does.</summary>
        public override IntSet copy() => new IntArraySet(this);
    }
}
