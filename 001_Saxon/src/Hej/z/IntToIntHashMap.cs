using System.Collections.Generic;

namespace Saxon.Hej.z
{
    /// <summary>An <see cref="IntToIntMap"/> held in a hash table; the default value is int.MinValue.</summary>
    public class IntToIntHashMap : IntToIntMap
    {
        private readonly Dictionary<int, int> entries;

        public IntToIntHashMap() : this(8)
        {
        }

        public IntToIntHashMap(int capacity)
        {
            entries = new Dictionary<int, int>(capacity);
        }

        public int getDefaultValue()
        {
            return int.MinValue;
        }

        /// <summary>
        /// Tells a key mapped to int.MinValue apart from an absent key, since get returns
        /// int.MinValue for both.
        /// </summary>
        public bool contains(int key)
        {
            return entries.ContainsKey(key);
        }

        public int get(int key)
        {
            int value;
            return entries.TryGetValue(key, out value) ? value : int.MinValue;
        }

        public void put(int key, int value)
        {
            entries[key] = value;
        }

        public int size()
        {
            return entries.Count;
        }

        public IntIterator keyIterator()
        {
            // A snapshot of the keys at call time; order follows the dictionary and is not sorted.
            int[] keys = new int[entries.Count];
            entries.Keys.CopyTo(keys, 0);
            return new IntArraySet.IntArrayIterator(keys, keys.Length);
        }
    }
}
