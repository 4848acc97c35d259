using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Fold = Saxon.Hej.functions.Fold;

namespace Saxon.Eej.ee.stream.adjunct
{
    public class FoldStreamer: StreamingAdjunct, FeedMaker
    {
        public override FeedMaker getFeedMaker(int arg)
        {
            // Only the sequence being folded is streamed; the other arguments use the default feed
            // makers.
            if (arg == 0)
            {
                return this;
            } else
            {
                return getDefaultFeedMaker(arg);
            }
        }

        public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context)
        {
            SystemFunctionCall fn = (SystemFunctionCall)getExpression();
            return new FoldFeed(watchManager, fn, @out, context);
        }

        private class FoldFeed: AtomicItemFeed
        {
            private readonly Fold fold;
            private WatchManager watchManager;
            /// <summary>
            /// Set when append closes the feed early, before terminating the input, so that the
            /// close() at the end of the input adds nothing more.
            /// </summary>
            private bool closed;

            public FoldFeed(WatchManager watchManager, SystemFunctionCall expression, ItemFeed result, XPathContext context) : base(expression, result, context)
            {
                this.watchManager = watchManager;
                Sequence[] otherArgValues = SequenceTool.makeSequenceArray(expression.getArity() - 1);
                for (int i = 1; i < expression.getArity(); i++)
                {
                    // Evaluated lazily in the context supplied when the feed is made.
                    otherArgValues[i - 1] = SequenceTool.toLazySequence(expression.getArg(i).iterate(context));
                }
                FoldingFunction ff = (FoldingFunction)expression.getTargetFunction();
                this.fold = ff.getFold(context, otherArgValues);
            }

            public override void append(Item item)
            {
                // After a failure further items are ignored; dynamicError records the failure.
                if (!hasFailed())
                {
                    try
                    {
                        fold.processItem(item);
                    }
                    catch (XPathException e)
                    {
                        dynamicError(e);
                    }
                    // We can quit before we reach the end of the input if the watch manager
                    // allows early exit, and if the fold function has reached a state
                    // where no further input will affect its output.
                    if (fold.isFinished() && watchManager.allowsEarlyExit())
                    {
                        close();
                        closed = true;
                        getTerminator().terminate();
                    }

                }
            }

            public override void close()
            {
                if (!hasFailed() && !closed)
                {
                    // Output is produced only at close, or at an early exit; a failed fold emits
                    // nothing.
                    Sequence seq = fold.result();
                    Outputter o = getNextOutputter();
                    processItems(seq.iterate(), o);
                    o.close();
                }
            }
        }
    }
}
