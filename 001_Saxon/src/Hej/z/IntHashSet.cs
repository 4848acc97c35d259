using System.Collections.Generic;

namespace Saxon.Hej.z
{
    /// <summary>A mutable set of ints held in a hash table.</summary>
    public class IntHashSet : IntSet
    {
        private readonly HashSet<int> members;

        public IntHashSet() : this(8)
        {
        }

        public IntHashSet(int capacity)
        {
            members = new HashSet<int>(capacity);
        }

        public override int size()
        {
            return members.Count;
        }

        public override bool contains(int value)
        {
            return members.Contains(value);
        }

        public override bool add(int value)
        {
            return members.Add(value);
        }

        public override IntIterator iterator()
        {
            // A snapshot, so adds after this call are not seen by the iterator. Order follows the
            // hash table, not numeric order.
            int[] values = new int[members.Count];
            members.CopyTo(values);
            return new IntArraySet.IntArrayIterator(values, values.Length);
        }
    }
}
