namespace Saxon.Hej.tree.jiter
{
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>An enumerator over a single object.</summary>
    public class MonoIterator<T> : IEnumerator<T>
    {
        private readonly T thing;
        /// <summary>
        /// 0 before the start, 1 on the object, 2 past it. It stops at 2, so repeated MoveNext
        /// calls keep returning false.
        /// </summary>
        private int state;

        public MonoIterator(T thing)
        {
            this.thing = thing;
        }

        public bool MoveNext()
        {
            if (state < 2)
            {
                state++;
            }
            return state == 1;
        }

        /// <summary>
        /// Outside state 1 this gives the default of T, not the object.
        /// </summary>
        public T Current => state == 1 ? thing : default;

        object IEnumerator.Current => Current;

        public void Reset()
        {
            state = 0;
        }

        public void Dispose()
        {
        }
    }
}
