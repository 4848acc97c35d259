/*
 * Streams the remove extension function by filtering. makeFilter evaluates the second argument to
 * an integer position, and the filter drops only the item at that position. getFeedMaker uses this
 * object only for the sequence argument.
 */
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.stream.adjunct
{
    /**
     * Handler to implement the exsl:remove extension function.
     */
    public class RemoveStreamer : FilteringAdjunct, FeedMaker
    {
        public override FilteringFeed.Filter makeFilter(XPathContext context, ItemFeed @out) {
            // The position is evaluated once per filter and cast from long to int.
            return new RemoveFilter((int) ((IntegerValue) ((SystemFunctionCall) getExpression())
                .getArg(1).evaluateItem(context)).longValue());
        }

        public override FeedMaker getFeedMaker(int arg) {
            // Any argument other than the streamed sequence uses the default feed maker.
            if (arg != 0) {
                return getDefaultFeedMaker(arg);
            }

            return this;
        }

        private class RemoveFilter : FilteringFeed.Filter
        {
            private readonly int removeIndex;

            public RemoveFilter(int removeIndex) {
                this.removeIndex = removeIndex;
            }

            public FilteringFeed.FilterResult matches(Hej.om.Item item, int position) {
                // A position that no item has removes nothing, and every item passes.
                if (position == removeIndex) {
                    return FilteringFeed.FilterResult.SKIP;
                }

                return FilteringFeed.FilterResult.MATCHES;
            }
        }
    }
}
