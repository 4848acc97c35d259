/*
 * Streams a call on map:entry() by feeding its second argument (index 1) while the key is
 * evaluated in the ordinary way. The feed collects every appended item into a list between open
 * and close. On close it evaluates argument 0 as an atomic key, wraps the list as a sequence and
 * appends a single-entry map downstream. It then closes the next outputter.
 */
using System.Collections.Generic;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.@event;
using Saxon.Hej.ma.map;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.om;
using Saxon.Hej.value;
using Saxon.Hej.trans;

namespace Saxon.Eej.ee.stream.adjunct
{
    ///
    /// Streaming adjunct for the map:entry() function
    /// 

    public class MapEntryStreamer : StreamingAdjunct, FeedMaker
    {

        public override FeedMaker getFeedMaker(int arg)
        {
            // Arguments other than index 1 use the default feed maker; for index 1 this object
            // itself is the feed maker.
            if (arg != 1) {
                return getDefaultFeedMaker(arg);
            } else {
                FeedMaker iterFM = this;

                return iterFM;
            }
        }

        public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed output, Saxon.Hej.expr.XPathContext context)
        {
            return new MapEntryFeed(getExpression(), output, context);
        }


        private class MapEntryFeed : ItemFeed
        {
            internal IList<Item> value;

            public MapEntryFeed(Expression exp, ItemFeed result, Saxon.Hej.expr.XPathContext context)
                : base(exp, result, context)
            {
            }

            public override void open(Terminator terminator)
            {
                base.open(terminator);
                // A new list on each open, so items from an earlier evaluation are not carried
                // over.
                value = new List<Item>();
            }


            public override void append(Item item)
            {
                value.Add(item);
            }

            public override void close()
            {
                // The key is evaluated only at close, in the feed's context, and the cast requires
                // it to be an atomic value.
                AtomicValue key = (AtomicValue)((SystemFunctionCall)getExpression()).getArg(0).evaluateItem(getContext());
                // Zero collected items give an entry whose value contains no items.
                GroundedValue val = SequenceExtent.makeSequenceExtent(value);
                SingleEntryMap entryMap = new SingleEntryMap(key, val, 40);
                ((Receiver)getNextOutputter()).append(entryMap);
                getNextOutputter().close();
            }
        }
    }
}
