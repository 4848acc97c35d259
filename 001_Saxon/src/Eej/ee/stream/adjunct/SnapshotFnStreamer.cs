/*
 * Supplies streaming feeds for a snapshot function call, each a SnapshotFeed writing to the given
 * output. The same kind of feed serves as the composing action and as the plain item feed. For a
 * watch, the call's first argument is made into a streaming pattern and the feed is wrapped in a
 * Trigger on it; without a pattern the watch maker is null.
 */
using Saxon.Hej.expr;
using Saxon.Hej.pattern;
using Saxon.Hej.trans;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;

namespace Saxon.Eej.ee.stream.adjunct {
    public class SnapshotFnStreamer : ComposingAdjunct, FeedMaker {

        public override ItemFeed makeComposingAction(WatchManager watchManager, ItemFeed @out, XPathContext context) {
            return new SnapshotFeed(watchManager, @out, context);
        }

        public override WatchMaker getWatchMaker(bool forGrouping) {
            Expression selectorExp = ((SystemFunctionCall) getExpression()).getArg(0);
            Pattern selection = StreamingPatternMaker.makeStreamingPattern(selectorExp, getConfiguration(), null);
            if (selection != null) {
                return new WatchMaker((watchManager, @out, context) => {
                    SnapshotFeed snapshotFeed = new SnapshotFeed(watchManager, @out, context);
                    return new Trigger(selection, snapshotFeed, context);
                });
            } else {
                return null;
            }
        }

        public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context) {
            return new SnapshotFeed(watchManager, @out, context);
        }
    }
}
