namespace Saxon.Impl.Helpers
{
    using System.Collections.Generic;

    /// <summary>Java-style set operations on .NET collections.</summary>
    public static class SetUtils
    {
        /// <summary>Add every item to the set; true if the set changed.</summary>
        public static bool AddAll<T>(ISet<T> set, IEnumerable<T> items)
        {
            bool changed = false;
            foreach (T item in items)
            {
                changed |= set.Add(item);
            }
            return changed;
        }
    }
}
