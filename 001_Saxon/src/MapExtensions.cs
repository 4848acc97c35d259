using System.Collections.Generic;
using Saxon.Impl.Helpers;

namespace Saxon
{
    /// <summary>
    /// Java's map get, put and getOrDefault as extension methods on .NET dictionaries. Being in the
    /// root namespace, they are found from every Saxon namespace without a using directive.
    /// </summary>
    public static class MapExtensions
    {
        public static V Get<K, V>(this IDictionary<K, V> map, K key) => MapUtils.Get(map, key);

        public static V Put<K, V>(this IDictionary<K, V> map, K key, V value) => MapUtils.Put(map, key, value);

        public static V GetOrDefault<K, V>(this IDictionary<K, V> map, K key, V defaultValue) => MapUtils.GetOrDefault(map, key, defaultValue);
    }
}
