/*
 * Streams subsequence() by filtering the first argument's items by position instead of building
 * the whole sequence. makeFilter evaluates the start and optional length once against the context
 * and gives the resulting bounds to SubsequenceFilter, which the filtering feed asks about each
 * item.
 */
using Saxon.Eej.ee.stream.feed;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.stream.adjunct
{
    /**
     * Streaming adjunct in the form of an event-handler for the subsequence() function
     */
    public class SubsequenceStreamer : FilteringAdjunct, FeedMaker
    {
        /// <summary>
        /// Only argument 0, the input sequence, is filtered here; the start and length arguments
        /// get the default feed.
        /// </summary>
        public override FeedMaker getFeedMaker(int arg) {
            if (arg != 0) {
                return getDefaultFeedMaker(arg);
            } else {
                return this;
            }
        }

        public override FilteringFeed.Filter makeFilter(XPathContext context, ItemFeed @out)
        {
            var fn = (SystemFunctionCall)getExpression();
            SystemFunction subseq = fn.getTargetFunction();

            // the spec says: normalize the start and length using round()
            var start = ((NumericValue)fn.getArg(1).evaluateItem(context)).round(0);
            // Start and length are rounded before being cut to int.
            int posStart = (int)start.longValue();
            int posEnd;
            if (subseq.getArity() == 3) {
                var len = ((NumericValue)fn.getArg(2).evaluateItem(context)).round(0);
                // Last position is start + length - 1: start 2 and length 3 keep positions 2 to 4.
                posEnd = (int)start.longValue() + (int)len.longValue() - 1;
            } else {
                // Without a length every position from start onward is kept.
                posEnd = int.MaxValue;
            }

            return new SubsequenceFilter(posStart, posEnd);
        }

        public class SubsequenceFilter : FilteringFeed.Filter
        {
            private readonly int first, last;
            public SubsequenceFilter(int first, int last)
            {
                this.first = first;
                this.last = last;
            }

            /// <summary>
            /// Positions before first are skipped and positions up to last match. Anything later
            /// returns DONE, so the feed can stop reading the input.
            /// </summary>
            public FilteringFeed.FilterResult matches(Item item, int position)
            {
                if (position < first) {
                    return FilteringFeed.FilterResult.SKIP;
                } else if (position <= last) {
                    return FilteringFeed.FilterResult.MATCHES;
                } else {
                    return FilteringFeed.FilterResult.DONE;
                }

            }
        }
    }
}
