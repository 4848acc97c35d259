/*
 * Base class for adjuncts whose streaming feed keeps or drops items. Subclasses supply only a
 * Filter, and makeItemFeed wraps it in a FilteringFeed that writes to the given output.
 */
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;

namespace Saxon.Eej.ee.stream.adjunct
{
    public abstract class FilteringAdjunct: TransmissionAdjunct, FeedMaker
    {
        public abstract FilteringFeed.Filter makeFilter(XPathContext context, ItemFeed @out);

        public override ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context)
        {
            FilteringFeed.Filter filter = makeFilter(context, @out);
            return new FilteringFeed(watchManager, @out, context, filter);
        }
    }
}
