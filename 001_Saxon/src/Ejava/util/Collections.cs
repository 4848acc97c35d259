using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Saxon.Ejava.util
{
    /// <summary>
    /// Helpers over collections.
    /// </summary>
    public static class Collections
    {
        /// <summary>
        /// An unmodifiable list holding just the given item.
        /// </summary>
        public static IList<T> singletonList<T>(T item) => new ReadOnlyCollection<T>(new[] { item });

        /// <summary>
        /// True if the two collections have no element in common, as judged by c2.Contains.
        /// </summary>
        public static bool disjoint<T>(ICollection<T> c1, ICollection<T> c2)
        {
            foreach (T e in c1)
            {
                if (c2.Contains(e))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
