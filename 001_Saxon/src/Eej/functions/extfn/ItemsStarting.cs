using Saxon.Ejava.io;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.extfn
{
    public abstract class ItemsStarting : SystemFunction
    {

        // Subclasses override to indicate whether the matching item is to be returned as part of the output (saxon:items-from)
        // or not (saxon:items-after)

        protected internal abstract bool includeMatchingItem();


        /**
         * Calls the extension function, supplying a sequence value as the first argument.
         *
         * @param context   evaluation context
         * @param arguments the actual arguments supplied. This function always has an arity of 2.
         *                  The first argument will always be supplied, and will contain the supplied sequence
         *                  The second will always be supplied but may be a zero-length sequence (interpreted as null),
         *                  containing the match condition calculated for each item in the sequence
         * @return the items in the input (first argument) from the first one that satisfies the condition supplied
         *         in the second argument.
         * @throws XPathException if any error occurs in the function.
         */

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            Sequence input = arguments[0];

            FunctionItem f = (FunctionItem)(arguments[1].head());

            return new LazySequence(new StartingIterator(input.iterate(), f, includeMatchingItem(), context));
        }

        /**
         * The iterator returned for the saxon:items-from/after function.
         */

        private class StartingIterator : SequenceIterator
        {

            private readonly SequenceIterator baseIterator;
            private readonly FunctionItem start;
            private readonly bool inclusive;
            private readonly XPathContext context;
            private bool started = false;
            private int position = 0;
            private readonly int arity;

            /**
             * Iterator that takes any sequence as input, and delivers a sequence containing
             * the items of the input sequence from the first one that matches a predicate: either
             * including or excluding the matching item itself.
             *
             * @param in        The base sequence
             * @param start     Predicate to identify where the output starts
             * @param inclusive true if the item matching the predicate is to be returned as the
             *                  first item (saxon:items-from); false if it is to be skipped (saxon:items-after)
             * @param context   the evaluation context
             */

            internal StartingIterator(SequenceIterator inIterator, FunctionItem start, bool inclusive, XPathContext context)
            {
                baseIterator = inIterator;
                this.start = start;
                this.inclusive = inclusive;
                this.context = context;
                position = 0;
                arity = start.getArity();
            }

            /**
             * Get the next item in the sequence
             *
             * @return the next item, or null when the end of the sequence has been reached
             */

            public Item next()
            {
                Item item;
                // Until the start item is found, this loop reads and discards items inside a
                // single call to next.
                while ((item = baseIterator.next()) != null)
                {
                    // The position is advanced for every item, including items returned after the
                    // start, so it stays a 1-based index into the input.
                    position++;
                    if (started)
                    {
                        // Once started, the remaining items are passed through without calling the
                        // predicate again.
                        return item;
                    }

                    try
                    {
                        BooleanValue isStart;
                        switch (arity)
                        {
                            case 0:
                                // The cast requires a boolean result; an empty or non-boolean
                                // predicate result fails here.
                                isStart = (BooleanValue)(start.call(context, new Sequence[0]).head());
                                break;
                            case 1:
                                isStart = (BooleanValue)(start.call(context, new Sequence[] { item }).head());
                                break;
                            default:
                                Int64Value zPosition = new Int64Value(position);
                                isStart =
                                    (BooleanValue)(start.call(context, new Sequence[]
                                        { item, zPosition }).head());
                                break;
                        }
                        if (isStart.getBooleanValue())
                        {
                            started = true;
                            // For items-after the matching item is skipped and the loop goes on,
                            // so the next item read is the first one returned.
                            if (inclusive)
                            {
                                return item;
                            }
                        }
                    }
                    catch (Saxon.Hej.trans.XPathException ex)
                    {
                        throw new UncheckedXPathException(ex);
                    }
                }
                // If no item ever matches, the whole input is consumed and the result is empty.
                return null;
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

        public class ItemsFrom : ItemsStarting
        {
            protected internal override bool includeMatchingItem()
            {
                return true;
            }

            
            public override string getStreamerName()
            {
                return "saxon:ItemsFrom";
            }
        }

        public class ItemsAfter : ItemsStarting
        {
            protected internal override bool includeMatchingItem()
            {
                return false;
            }

            
            public override string getStreamerName()
            {
                return "saxon:ItemsAfter";
            }
        }
    } 
}
