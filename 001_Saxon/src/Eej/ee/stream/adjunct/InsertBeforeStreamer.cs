/*
 * Streams insert-before() by choosing a feed according to which argument is consumed.
 * InsertBeforeFeed1 handles a streamed argument 0, with the inserted items taken from argument 2.
 * InsertBeforeFeed3 handles a streamed argument 2, evaluating argument 0 and splitting it around
 * the streamed items. Any other consuming argument goes to the default feed maker, and both feeds
 * pass selected parent nodes straight to the result feed.
 */
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.stream.adjunct
{
    /**
     * Streamability adjunct for the insert-before() function
     */

    public class InsertBeforeStreamer : TransmissionAdjunct, FeedMaker
    {

        /// <summary>
        /// Starts at -1 and is recomputed by findConsumingArg on each watch-maker or feed request,
        /// with the previous value passed in.
        /// </summary>
        private int consumingArg = -1;

        public override Saxon.Eej.ee.stream.watch.WatchMaker getWatchMaker(bool forGrouping)
        {
            consumingArg = findConsumingArg(getExpression(), consumingArg);
            return base.getWatchMaker(forGrouping);
        }

        override public ItemFeed makeItemFeed(Saxon.Eej.ee.stream.watch.WatchManager watchManager, ItemFeed output, XPathContext context)
        {
            consumingArg = findConsumingArg(getExpression(), consumingArg);
            switch (consumingArg)
            {
                case 0:
                    return new InsertBeforeFeed1((SystemFunctionCall)getExpression(), output, context);
                case 2:
                    return new InsertBeforeFeed3((SystemFunctionCall)getExpression(), output, context);
                default:
                    return getDefaultFeedMaker(consumingArg).makeItemFeed(watchManager, output, context);
            }
        }

        /// <summary>
        /// Counts each streamed item or selected parent node and writes argument 2's items just
        /// before the one at insertPosition.
        /// </summary>
        private class InsertBeforeFeed1 : GroundedItemFeed
        {
            internal int position;
            internal int insertPosition;
            /**
             * Constructor
             *
             * @param exp     the insert-before() call
             * @param result  the consumer to which answers are written
             * @param context the dynamic evaluation context
             */
            public InsertBeforeFeed1(SystemFunctionCall exp, ItemFeed result, XPathContext context)
                : base(exp, result, context)
            {
            }

            public override void open(Terminator terminator)
            {
                base.open(terminator);
                SystemFunctionCall sfc = (SystemFunctionCall)getExpression();
                // A position of zero or less inserts at open. Because position is incremented
                // before every comparison and so is at least 1, the insertion is never repeated.
                insertPosition = (int)((NumericValue) sfc.getArg(1).evaluateItem(getContext())).longValue();
                if (insertPosition <= 0)
                {
                    doInsertion();
                }
            }

            public override void append(Item item)
            {
                position++;
                if (position == insertPosition)
                {
                    doInsertion();
                }
                getNextOutputter().append(item);
            }

            private void doInsertion()
            {
                SystemFunctionCall sfc = (SystemFunctionCall)getExpression();
                ItemFeed.processItems(sfc.getArg(2).iterate(getContext()), getNextOutputter());
            }

            public override void close()
            {
                // The extra increment treats end of input as one more slot, so a position past the
                // last item still appends argument 2. For example, with 3 items and insertPosition
                // 4, position reaches 4 here and the insertion happens. If the insertion already
                // happened in the stream, position now exceeds insertPosition.
                position++;
                if (position <= insertPosition)
                {
                    doInsertion();
                }
                getNextOutputter().close();
            }

            public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId)
            {
                // A selected parent node counts as an item, so insertion can precede it exactly as
                // in append.
                position++;
                if (position == insertPosition)
                {
                    doInsertion();
                }
                return getResultFeed().startSelectedParentNode(node, locationId);
            }

            public override void endSelectedParentNode(Location locationId)
            {
                getResultFeed().endSelectedParentNode(locationId);
            }
        }

        /// <summary>
        /// In open, this writes the items of argument 0 that precede insertPosition. Streamed items
        /// then pass straight through, and close writes the rest of argument 0.
        /// </summary>
        private class InsertBeforeFeed3 : GroundedItemFeed
        {

            private SequenceIterator arg0iter;

            /**
             * Constructor
             *
             * @param exp     the insert-before() call
             * @param result  the consumer to which answers are written
             * @param context the dynamic evaluation context
             */
            public InsertBeforeFeed3(SystemFunctionCall exp, ItemFeed result, XPathContext context)
                : base(exp, result, context)
            {
            }

            public override void open(Terminator terminator)
            {
                base.open(terminator);
                SystemFunctionCall sfc = (SystemFunctionCall)getExpression();
                int insertPosition = (int)((NumericValue) sfc.getArg(1).evaluateItem(getContext())).longValue();
                arg0iter = sfc.getArg(0).iterate(getContext());
                Outputter nextOutputter = getNextOutputter();
                // Writes insertPosition-1 items; for example, 3 writes the first two. A position
                // of 1 or less writes none, so streamed items come first.
                for (int pos = 1; pos < insertPosition; pos++)
                {
                    Item next = arg0iter.next();
                    if (next == null)
                    {
                        // Clearing the iterator marks argument 0 as exhausted, so close writes
                        // nothing more.
                        arg0iter = null;
                        break;
                    }
                    nextOutputter.append(next);
                }
            }

            public override void append(Item item)
            {
                getNextOutputter().append(item);
            }

            public override void close()
            {
                if (arg0iter != null)
                {
                    ItemFeed.processItems(arg0iter, getNextOutputter());
                }
                base.close();
            }

            public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId)
            {
                return getResultFeed().startSelectedParentNode(node, locationId);
            }

            public override void endSelectedParentNode(Location locationId)
            {
                getResultFeed().endSelectedParentNode(locationId);
            }
        }
    }
}
