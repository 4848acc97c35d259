using Saxon.Ejava.util;
using Saxon.Hej.z;
using System.Collections.Generic;
using Saxon.Hej.str;

namespace Saxon.Impl.Overrides
{
    public class ZenoStringCodepoints : IntIterator
    {
        public ZenoStringCodepoints(IList<UnicodeString> segments)
        {
            // Primes the first segment so that hasNext is correct right away; an empty list ends
            // the iteration at once.
            outerIterator = segments.GetEnumerator();
            lookAhead();
        }

        private bool finished;

        private readonly IEnumerator<UnicodeString> outerIterator;

        private IntIterator innerIterator;

        /**
         * Determine if there are any more integers in the iteration
         *
         * @return true if there are more items to come
         */

        public bool hasNext()
        {
            return !finished;
        }

        /**
         * Get the next Integer in the sequence
         *
         * @return the next integer
         * @throws NoSuchElementException
         *          if there are no more integers in the sequence
         */
        public int next()
        {
            if (finished)
            {
                throw new NoSuchElementException();
            }
            var c = innerIterator.next();
            // Moves to the next segment as soon as the current one runs out, so hasNext stays true
            // exactly while a code point is left. An empty segment that is not the first would
            // make innerIterator.next fail.
            if (!innerIterator.hasNext())
            {
                lookAhead();
            }
            return c;
        }

        private void lookAhead()
        {
            if (outerIterator.MoveNext())
            {
                innerIterator = outerIterator.Current.codePoints();
                return;
            }

            finished = true;
        }
    }
}
