namespace Ejava.Extensions
{
    using System.Collections.Generic;
    using Saxon.Impl.Helpers;

    /// <summary>
    /// Java's map.put and map.get as extension methods on .NET dictionaries: put stores the value and returns the
    /// one it replaced, or the default when the key was absent.
    /// </summary>
    public static class MapExtensions
    {
        public static V Put<K, V>(this IDictionary<K, V> map, K key, V value)
        {
            return MapUtils.Put(map, key, value);
        }
    }
}
