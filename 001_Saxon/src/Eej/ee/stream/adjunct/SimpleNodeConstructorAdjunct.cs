/*
 * Makes this adjunct its own feed maker for operand 0 of a simple node constructor, producing a
 * SimpleNodeConstructorFeed that writes to the given output. Every other operand uses the default
 * feed maker, and the watch manager argument is unused.
 */
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.trans;
using Saxon.Hej.tree.iter;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.trans;

namespace Saxon.Eej.ee.stream.adjunct {
    public class SimpleNodeConstructorAdjunct : StreamingAdjunct, FeedMaker {
        public override FeedMaker getFeedMaker(int arg) {
            if (arg == 0) {
                return this;
            } else {
                return getDefaultFeedMaker(arg);
            }
        }

        public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context) {
            return new SimpleNodeConstructorFeed(getExpression(), @out, context);
        }
    }
}
