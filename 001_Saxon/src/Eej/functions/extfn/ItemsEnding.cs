using Saxon.Ejava.io;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.extfn
{
    public abstract class ItemsEnding : SystemFunction
    {

        // Subclasses override to indicate whether the matching item is to be returned as part of the output (saxon:items-until)
        // or not (saxon:items-before)

        protected internal abstract bool includeMatchingItem();


        /**
         * Calls the extension function, supplying a sequence value as the first argument.
         *
         * @param context   evaluation context
         * @param arguments the actual arguments supplied (length == 2).
         *                  The first argument will always be supplied, and will contain the supplied sequence
         *                  The second will always be supplied but may be a zero-length sequence (interpreted as null),
         *                  containing the match condition calculated for each item in the sequence
         * @return the items in the input (first argument) up to the first one that satisfies the condition supplied
         *         in the second argument.
         * @throws XPathException if any error occurs in the function.
         */


        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            Sequence input = arguments[0];

            FunctionItem f = (FunctionItem)(arguments[1].head());

            return new LazySequence(new EndingIterator(input.iterate(), f, includeMatchingItem(), context));
        }

        /**
         * The iterator returned for the saxon:items-before/until function.
         */

        private class EndingIterator : SequenceIterator
        {

            private readonly SequenceIterator baseIterator;
            private readonly FunctionItem end;
            private readonly bool inclusive;
            private readonly XPathContext context;
            private bool finished = false;
            /// <summary>
            /// The arity chosen for the predicate decides which arguments it gets: none, the item,
            /// or the item and its 1-based position.
            /// </summary>
            private readonly int arity;
            private int position;

            /**
             * Iterator that takes any sequence as input, and delivers a sequence containing
             * the items of the input sequence up to the first one that matches a predicate: either
             * including or excluding the matching item itself.
             *
             * @param in        The base sequence
             * @param end       Predicate to identify when the limit has been reached
             * @param inclusive true if the item matching the predicate is to be returned as the last item
             * @param context   the evaluation context
             */

            internal EndingIterator(SequenceIterator inIterator, FunctionItem end, bool inclusive, XPathContext context)
            {
                baseIterator = inIterator;
                this.end = end;
                this.inclusive = inclusive;
                this.context = context;
                arity = end.getArity();
                position = 0;
            }

            /**
             * Get the next item in the sequence
             *
             * @return the next item, or null when the end of the sequence has been reached
             */

            public Item next()
            {
                try
                {
                    // After the end condition is met, later calls return null without reading the
                    // base iterator again.
                    if (finished)
                    {
                        return null;
                    }
                    Item item = baseIterator.next();
                    // The position counts every item read, so the first item is position 1.
                    position++;
                    if (item == null)
                    {
                        finished = true;
                        return null;
                    }

                    BooleanValue isEnd;
                    switch (arity)
                    {
                        case 0:
                            // The result of the predicate is cast to a boolean value, so a
                            // predicate that returns an empty or non-boolean result fails here
                            // instead of being treated as false.
                            isEnd = (BooleanValue)(end.call(context, new Sequence[0]).head());
                            break;
                        case 1:
                            isEnd = (BooleanValue)(end.call(context, new Sequence[] { item }).head());
                            break;
                        default:
                            Int64Value zPosition = new Int64Value(position);
                            isEnd = (BooleanValue)(end.call(context, new Sequence[] { item, zPosition }).head());
                            break;
                    }
                    // Once the predicate is true, no further items are read, even if later items
                    // would not match.
                    if (isEnd.getBooleanValue())
                    {
                        finished = true;
                        if (inclusive)
                        {
                            // items-until returns the matching item as the last one.
                            return item;
                        }
                        else
                        {
                            // items-before drops the matching item and releases the base iterator
                            // at once, since nothing more will be read from it.
                            baseIterator.close();
                            return null;
                        }
                    }
                    else
                    {
                        return item;
                    }
                }
                catch (Saxon.Hej.trans.XPathException ex)
                {
                    throw new UncheckedXPathException(ex);
                }
            }

            /**
             * Close the iterator early (if the base iterator has not been consumed, and has resources that
             * need to be released)
             */

            public void close()
            {
                baseIterator.close();
            }
        }

        public class ItemsUntil : ItemsEnding
        {
            protected internal override bool includeMatchingItem()
            {
                return true;
            }

            
            public override string getStreamerName()
            {
                return "saxon:ItemsUntil";
            }
        }

        public class ItemsBefore : ItemsEnding
        {
            protected internal override bool includeMatchingItem()
            {
                return false;
            }

            
            public override string getStreamerName()
            {
                return "saxon:ItemsBefore";
            }
        }
    } 
}
