namespace Saxon.Hej.tree.jiter
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Enumerates the items of a first enumerator, then those of a second one, which is obtained
    /// only when the first is exhausted.
    /// </summary>
    public class ConcatenatingIterator<T> : IEnumerator<T>
    {
        private IEnumerator<T> active;
        private Func<IEnumerator<T>> second;

        public ConcatenatingIterator(IEnumerator<T> first, Func<IEnumerator<T>> second)
        {
            active = first;
            this.second = second;
        }

        public bool MoveNext()
        {
            if (active.MoveNext())
            {
                return true;
            }
            if (second == null)
            {
                return false;
            }
            active = second();
            second = null;
            return active.MoveNext();
        }

        public T Current => active.Current;

        object IEnumerator.Current => Current;

        public void Reset()
        {
            throw new NotSupportedException();
        }

        public void Dispose()
        {
            active.Dispose();
        }
    }
}
