/*
 * Streams fn:not by giving its argument to a negated boolean feed. Inspection behaviour comes from
 * InspectionAdjunct.
 */
using Saxon.Eej.ee.stream.feed;
using Saxon.Hej.expr;
using Saxon.Hej.om;

namespace Saxon.Eej.ee.stream.adjunct
{
    public class NotFnStreamer : InspectionAdjunct, FeedMaker
    {

        public ItemFeed makeItemFeed(Eej.ee.stream.watch.WatchManager watchManager, ItemFeed @out, XPathContext context) {
            return new BooleanFnFeed.Negative(watchManager, getExpression(), @out, context);
        }

    }
}
