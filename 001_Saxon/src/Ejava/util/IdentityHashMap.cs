using System.Collections.Generic;

namespace Saxon.Ejava.util
{
    /// <summary>
    /// A map whose keys are compared by reference, not by Equals, so distinct but equal objects
    /// are distinct keys.
    /// </summary>
    public class IdentityHashMap<K, V> : Dictionary<K, V> where K : class
    {
        public IdentityHashMap() : base(ReferenceEqualityComparer.Instance) { }

        public IdentityHashMap(int expectedSize) : base(expectedSize, ReferenceEqualityComparer.Instance) { }

        /// <summary>
        /// The value for key, or the default (null) if there is none.
        /// </summary>
        public V Get(K key) => TryGetValue(key, out V value) ? value : default;

        /// <summary>
        /// Sets the value for key, returning the value it replaced or the default (null).
        /// </summary>
        public V Put(K key, V value)
        {
            TryGetValue(key, out V old);
            this[key] = value;
            return old;
        }
    }
}
