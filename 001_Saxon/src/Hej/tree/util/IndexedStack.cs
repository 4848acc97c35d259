namespace Saxon.Hej.tree.util
{
    using System.Collections.Generic;

    /// <summary>A stack whose entries can also be read and replaced by depth (0 is the bottom).</summary>
    public class IndexedStack<T>
    {
        private readonly List<T> entries = new List<T>();

        public void push(T item) => entries.Add(item);

        public T pop()
        {
            T top = entries[entries.Count - 1];
            entries.RemoveAt(entries.Count - 1);
            return top;
        }

        public T get(int depth) => entries[depth];

        public void set(int depth, T item) => entries[depth] = item;

        public int size() => entries.Count;
    }
}
