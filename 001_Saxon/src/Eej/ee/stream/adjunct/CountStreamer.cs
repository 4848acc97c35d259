/*
 * Counts the items reported through an ExistenceFeed and, on close, emits the total as a single
 * integer.
 */
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.stream.adjunct;

public class CountStreamer : InspectionAdjunct, FeedMaker {

    public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed Out, XPathContext context) {
        return new CountingFeed(getExpression(), Out, context);
    }

    private class CountingFeed : ExistenceFeed {
        private long count = 0;

        public CountingFeed(Expression exp, ItemFeed result, XPathContext context) : base(exp, result, context) {
        }

        public override void action() {
            // Each call to action adds one to the count.
            count++;
        }

        public override void close() {
            Receiver o = getNextOutputter();
            o.append(
                Int64Value.makeIntegerValue(count)
            );
            // The count is reset after it is emitted. For example, three items give 3, and the
            // count goes back to 0 before the output is closed.
            count = 0;
            o.close();
        }
    }
}
