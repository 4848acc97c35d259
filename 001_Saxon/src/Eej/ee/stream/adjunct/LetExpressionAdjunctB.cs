using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.@event;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.om;
using Saxon.Eej.ee.trans;
using Saxon.Hej.trans;

namespace Saxon.Eej.ee.stream.adjunct
{
    ///
    /// Streamability extension for a let expression, which is being used to fork a streamed
    /// input file: specifically (let $doc := doc($uri) return <something>{$doc//x}{$doc//y}</something>)
    ///
 public class LetExpressionAdjunctB : TransmissionAdjunct
    {
        public override WatchMaker getWatchMaker(bool forGrouping)
        {
            Expression action = ((LetExpression)getExpression()).getAction();
            // Here the action is the part that gets inverted; the bound sequence is evaluated
            // eagerly when the feed opens.
            Inversion inversion1 = Inversion.invertExpression(action, forGrouping);
            inversion1 = inversion1.copy();
            Inversion.PushAction pa = new Inversion.PushAction();
            pa.feedMaker = new FeedMakerDelegate((watchManager, @out, context) => {

                return makeItemFeed(watchManager, @out, context);

            });
            pa.pushMethod = 16;
            pa.streamingChildSequence = 0;
            inversion1.prepend(pa);
            return new WatchMaker(inversion1.getWatch);
        }

        public override ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed outer, Saxon.Hej.expr.XPathContext context)
        {
            return new LetItemFeed(getExpression(), outer, context);
        }

        ///
        /// Subclass of ItemFeed that does the real work. This binds the sequence to a local variable,
        /// then processes the action part of the let expression in the normal way.
        ///
        private class LetItemFeed : ItemFeed
        {
            private readonly Saxon.Hej.expr.XPathContext context;

            public LetItemFeed(Expression filter, ItemFeed outer, Saxon.Hej.expr.XPathContext context)
                : base(filter, outer, context)
            {
                // This keeps the context that base returns, so the variable is bound and read in
                // that same context.
                this.context = getContext();
            }

            /// <summary>
            /// The binding is evaluated before any streamed events arrive, so the action sees the
            /// variable from its first event.
            /// </summary>
            public override void open(Terminator terminator)
            {
                base.open(terminator);
                try
                {
                    // evaluate the sequence expression and bind the result to the variable
                    Sequence val = ((LetExpression)getExpression()).eval(context);
                    context.setLocalVariable(((LetExpression)getExpression()).getLocalSlotNumber(), val);
                }
                catch (XPathException err)
                {
                    // The error is reported through the feed and not thrown; the hasFailed checks
                    // below then drop all later output.
                    dynamicError(err);
                }
            }

            public override Receiver startSelectedParentNode(FleetingParentNode node, Saxon.Hej.s9api.Location locationId)
            {
                if (!hasFailed())
                {
                    return getResultFeed().startSelectedParentNode(node, locationId);
                }
                return null;
            }

            public override void append(Item item)
            {
                if (!hasFailed())
                {
                    ((Receiver)getNextOutputter()).append(item);
                }
            }

            // overridden methods on BaseItemFeed that are different from
            // corresponding methods on the Outputter
            public override void endSelectedParentNode(Saxon.Hej.s9api.Location locationId)
            {
                if (!hasFailed())
                {
                    getResultFeed().endSelectedParentNode(locationId);
                }
            }
        }
    }
}
