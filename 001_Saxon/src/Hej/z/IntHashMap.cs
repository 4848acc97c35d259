using System.Collections.Generic;

namespace Saxon.Hej.z
{
    /// <summary>A map from ints to objects; a missing key gives the default value of T (null for classes).</summary>
    public class IntHashMap<T>
    {
        private readonly Dictionary<int, T> entries;

        public IntHashMap() : this(8)
        {
        }

        public IntHashMap(int capacity)
        {
            entries = new Dictionary<int, T>(capacity);
        }

        public T get(int key)
        {
            T value;
            entries.TryGetValue(key, out value);
            return value;
        }

        /// <summary>Sets the value for a key, returning the value it replaced (default if none).</summary>
        public T put(int key, T value)
        {
            T previous;
            entries.TryGetValue(key, out previous);
            entries[key] = value;
            return previous;
        }

        /// <summary>Removes a key, returning true if it was present.</summary>
        public bool remove(int key)
        {
            return entries.Remove(key);
        }

        public int size()
        {
            return entries.Count;
        }

        public IntIterator keyIterator()
        {
            return keySet().iterator();
        }

        /// <summary>Returns a snapshot of the keys.</summary>
        public IntSet keySet()
        {
            IntHashSet keys = new IntHashSet(entries.Count);
            foreach (int key in entries.Keys)
            {
                keys.add(key);
            }
            return keys;
        }

        public IEnumerator<T> valueIterator()
        {
            return entries.Values.GetEnumerator();
        }

        public IEnumerable<T> valueSet()
        {
            return entries.Values;
        }
    }
}
