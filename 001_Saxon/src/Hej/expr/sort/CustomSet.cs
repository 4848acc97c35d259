namespace Saxon.Hej.expr.sort
{
    using System.Collections.Generic;

    /// <summary>A set whose members are matched by a supplied equality rule rather than their own.</summary>
    public class CustomSet<T>
    {
        private readonly HashSet<T> set;

        public CustomSet(IEqualityComparer<T> comparer) => set = new HashSet<T>(comparer);

        /// <summary>Add an item; false if an equal item was already present.</summary>
        public bool add(T item) => set.Add(item);
    }
}
