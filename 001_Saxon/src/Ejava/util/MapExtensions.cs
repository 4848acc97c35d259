using System.Collections.Generic;
using Saxon.Impl.Helpers;

namespace Saxon.Ejava.util
{
    /// <summary>Java's map get, put and getOrDefault as extension methods on .NET dictionaries.</summary>
    public static class MapExtensions
    {
        public static V Get<K, V>(this IDictionary<K, V> map, K key) => MapUtils.Get(map, key);

        public static V Put<K, V>(this IDictionary<K, V> map, K key, V value) => MapUtils.Put(map, key, value);

        public static V GetOrDefault<K, V>(this IDictionary<K, V> map, K key, V defaultValue) => MapUtils.GetOrDefault(map, key, defaultValue);
    }
}
