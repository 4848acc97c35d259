namespace Saxon.Hej.expr.sort
{
    using System.Collections.Generic;

    /// <summary>A map whose keys are matched by a supplied equality rule rather than their own.</summary>
    public class CustomMap<K, V>
    {
        private readonly Dictionary<K, V> map;

        public CustomMap(IEqualityComparer<K> comparer) => map = new Dictionary<K, V>(comparer);

        public void put(K key, V value) => map[key] = value;

        public bool containsKey(K key) => map.ContainsKey(key);

        /// <summary>The value for the key, or the default (null) if there is none.</summary>
        public V get(K key) => map.GetValueOrDefault(key);

        public ICollection<V> values() => map.Values;
    }
}
