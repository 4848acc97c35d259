namespace Saxon.Impl.DataModel
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>The items of an enumerator that satisfy a predicate.</summary>
    public class FilterEnumerator<T> : IEnumerator<T>
    {
        private readonly IEnumerator<T> baseEnumerator;
        private readonly Predicate<T> predicate;

        public FilterEnumerator(IEnumerator<T> baseEnumerator, Predicate<T> predicate)
        {
            this.baseEnumerator = baseEnumerator;
            this.predicate = predicate;
        }

        /// <summary>
        /// Valid only after MoveNext returned true; items the predicate rejects are never exposed.
        /// </summary>
        public T Current => baseEnumerator.Current;

        object IEnumerator.Current => Current;

        public bool MoveNext()
        {
            // Consumes base items until one passes; returns false once the base is exhausted.
            while (baseEnumerator.MoveNext())
            {
                if (predicate(baseEnumerator.Current))
                {
                    return true;
                }
            }
            return false;
        }

        public void Reset()
        {
            baseEnumerator.Reset();
        }

        public void Dispose()
        {
            // Disposing this disposes the wrapped enumerator, so the caller hands over ownership
            // of it.
            baseEnumerator.Dispose();
        }
    }
}
