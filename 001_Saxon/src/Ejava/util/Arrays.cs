using System;
using System.Collections.Generic;

namespace Saxon.Ejava.util
{
    /// <summary>
    /// Operations on arrays: list views, resized copies, equality and binary search.
    /// </summary>
    public static class Arrays
    {
        /// <summary>
        /// A fixed-size list backed by the array: writes go through to it, and adding or removing
        /// throws NotSupportedException.
        /// </summary>
        public static IList<T> asList<T>(params T[] a)
        {
            return a;
        }

        /// <summary>
        /// A copy truncated or padded with default values to newLength.
        /// </summary>
        public static T[] copyOf<T>(T[] original, int newLength)
        {
            T[] copy = new T[newLength];
            Array.Copy(original, copy, Math.Min(original.Length, newLength));
            return copy;
        }

        /// <summary>
        /// True if both are null, or both have the same length and equal elements in order.
        /// </summary>
        public static bool Equals<T>(T[] a, T[] b)
        {
            if (a == null || b == null)
            {
                return a == b;
            }
            return ((ReadOnlySpan<T>)a).SequenceEqual(b, EqualityComparer<T>.Default);
        }

        /// <summary>
        /// Searches a sorted array of strings, compared code unit by code unit. Returns the index
        /// of key, or -(insertion point) - 1 if it is absent.
        /// </summary>
        public static int binarySearch(string[] a, string key)
        {
            return Array.BinarySearch(a, key, StringComparer.Ordinal);
        }
    }
}
