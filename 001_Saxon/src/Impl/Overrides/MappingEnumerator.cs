using System;
using System.Collections;
using System.Collections.Generic;

namespace Saxon.Impl.Overrides
{

    /**
* An enumerator that applies a mapping function to each member of the underlying
* enumerator.
* @param <S> type of items in the base sequence
* @param <T> type of items in the result sequence
*/

    public class MappingEnumerator<S, T> : IEnumerator<T>
    {

        private readonly IEnumerator<S> baseEnumerator;
        private readonly Func<S, T> mapper;
        private T nextItem;

        public MappingEnumerator(IEnumerator<S> baseEnumerator, Func<S, T> mapper)
        {
            this.baseEnumerator = baseEnumerator;
            this.mapper = mapper;
            nextItem = default(T);
        }

        /// <summary>
        /// Null results from the mapper are skipped, so the sequence can come out shorter than the
        /// base sequence; after the end, Current is default(T).
        /// </summary>
        public bool MoveNext()
        {
            while (true)
            {
                if (baseEnumerator.MoveNext())
                {
                    T it = mapper(baseEnumerator.Current);
                    if (it != null)
                    {
                        nextItem = it;
                        return true;
                    }
                    else
                    {
                        // keep looking for a non-null item
                    }
                }
                else
                {
                    nextItem = default;
                    return false;
                }
            }
        }

        public void Reset()
        {
            throw new NotSupportedException();
        }

        object IEnumerator.Current => Current;

        /// <summary>
        /// Disposing the mapper also disposes the base enumerator, which it takes ownership of.
        /// </summary>
        public void Dispose()
        {
            baseEnumerator.Dispose();
        }

        public T Current => nextItem;
    }
}
