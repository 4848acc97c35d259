/*
 * Java-Map-style operations over IDictionary, where a missing key gives default(V) instead of
 * throwing, plus a lazy converter from string-keyed entries to key-value pairs.
 */
using System;
using System.Collections.Generic;
using Saxon.Ejava.lang;
using Saxon.Hej.expr.parser;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.value;
using KeyValuePair = Saxon.Hej.ma.map.KeyValuePair;

namespace Saxon.Impl.Helpers;

public class MapUtils
{

    public static V Get<K,V>(IDictionary<K, V> map, K key) {
        // default(V) is null for reference types and zero for numbers, so a stored default can't
        // be told apart from a missing key.
        return map.TryGetValue(key, out var val) ? val : default;
    }

    public static V Put<K, V>(IDictionary<K, V> map, K key, V value) {
        var oldValue = Get(map, key);
        map[key] = value;
        return oldValue;
    }

    public static void PutAll<K, V>(IDictionary<K, V> map, IDictionary<K, V> other) {
        foreach (var entry in other) {
            map[entry.Key] = entry.Value;
        }
    }

    public static ISet<K> KeySet<K, V>(IDictionary<K, V> map)  {
        // Copies the keys, so later changes to the map don't show in the returned set.
        return new HashSet<K>(map.Keys);
    }

    public static V ComputeIfAbsent<K, V>(IDictionary<K, V> map, K key, Func<K, V> mappingFunction) where V : class {
        if (map.ContainsKey(key)) {
            return map[key];
        } else {
            // The function runs only for a missing key, and its result is stored even if it is
            // null.
            var v = mappingFunction(key);
            map[key] = v;
            return v;
        }
    }

    public static V GetOrDefault<K, V>(IDictionary<K, V> map, K key, V defaultVal) {
        if (map.TryGetValue(key, out var val)) {
            return val;
        } else {
            return defaultVal;
        }

    }

    /// <summary>Puts the value for an absent key, else the result of combining the existing value with it; returns the value now held.</summary>
    public static V Merge<K, V>(IDictionary<K, V> map, K key, V value, Func<V, V, V> combine) {
        // With combine as addition, an existing 3 merged with 4 stores and returns 7, while an
        // absent key just stores 4.
        V result = map.TryGetValue(key, out var existing) ? combine(existing, value) : value;
        map[key] = result;
        return result;
    }

    /// <summary>
    /// Returns the existing value if the key is present, and default after storing newVal.
    /// </summary>
    public static V PutIfAbsent<K, V>(IDictionary<K, V> map, K key, V newVal) {
        if (map.ContainsKey(key)) {
            return map[key];
        } else {
            map[key] = newVal;
            return default;
        }

    }

    public static IEnumerator<KeyValuePair> convertStringKeyValuePairs(IDictionary<UnicodeString, GroundedValue> map) {
        foreach (var entry in map) {
            // Each UnicodeString key is wrapped as a StringValue only as the enumerator advances.
            yield return new KeyValuePair(new StringValue(entry.Key), entry.Value);
        }
    }
}
