/*
 * Streams fn:exists by building a feed that writes one boolean to the next outputter. The first
 * item reported writes true. If no item arrives, close writes false. When the watch manager allows
 * early exit, the first item also closes the output and terminates the input, so the rest of the
 * stream is not read.
 */
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.value;
using Exists = Saxon.Hej.functions.Exists;
using FeedMaker = Saxon.Eej.ee.stream.feed.FeedMaker;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Implementation of fn:exists() with streaming
    /// </summary>
    public class ExistsStreamer: InspectionAdjunct, FeedMaker
    {
        public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context)
        {
            return new ExistsExistenceFeed(getExpression(), @out, context, watchManager);
        }

        private class ExistsExistenceFeed : ExistenceFeed
        {
            internal bool found = false;
            internal bool closed = false;
            internal WatchManager watchManager;

            protected internal ExistsExistenceFeed(Expression exp, ItemFeed result, XPathContext context, WatchManager watchManager) : base (exp, result,  context)
            {
                this.watchManager = watchManager;
            }

            /// <summary>
            /// Runs for each item reported, but only the first call does anything. Setting closed
            /// records that the output is already closed, so close() will not close it a second
            /// time.
            /// </summary>
            public override void action()
            {
                if (!found)
                {
                    getNextOutputter().append(BooleanValue.TRUE);
                    found = true;
                    if (watchManager.allowsEarlyExit())
                    {
                        closed = true;
                        getNextOutputter().close();
                        getTerminator().terminate();
                    }
                }
            }

            public override void close()
            {
                // found is still false only when no item arrived, so the result is false.
                if (!found)
                {
                    getNextOutputter().append(BooleanValue.FALSE);
                }
                if (!closed)
                {
                    getNextOutputter().close();
                }
            }
        }
    }
}
