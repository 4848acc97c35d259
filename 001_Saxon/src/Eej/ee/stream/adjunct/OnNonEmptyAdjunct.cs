using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;

namespace Saxon.Eej.ee.stream.adjunct
{
    /*
         * This class implements xsl:on-non-empty, which is a conditional block of the form
         * xsl:X (other attributes) {.... xsl:on-non-empty{ .}}
         * It arrives here as a composite (xsl:X, xsl:on-non-empty)
         * This is conceptually conditional as well apart from the need to treat document and element
         * specially because the content might then be discarded.
         */
    public class OnNonEmptyAdjunct : TransmissionAdjunct
    {
        public override ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, Hej.expr.XPathContext context) {
            // The same feed is passed as both arguments, and events go into the block's tentative
            // buffer rather than straight to the output.
            var f = new OnNonEmptyAdjunct.Inner_FeedToEventBuffer_1(this, @out, @out, context);
            f.setBuffer(((ConditionalBlockAdjunct.ConditionalBlockFeed) @out)
                .getTentativeContent());
            return f;
        }

        private class Inner_FeedToEventBuffer_1 : FeedToEventBuffer
        {
            private readonly OnNonEmptyAdjunct outerInstance;

            public Inner_FeedToEventBuffer_1(OnNonEmptyAdjunct outerInstance, ItemFeed arg1, ItemFeed arg2,
                Hej.expr.XPathContext arg3) : base(arg1, arg2, arg3) {
                this.outerInstance = outerInstance;
            }

            public override void open(Terminator terminator) {
                base.open(terminator);
            }

            public override void close() {
                ((ConditionalBlockAdjunct.ConditionalBlockFeed) getNextOutputter()).flushIfNonEmpty();
                getNextOutputter().close();
            }
        }
    }
}
