using System;
using Saxon.Ejava.util;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.trans;
using Saxon.Hej.expr;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.s9api;
using Saxon.Hej.om;
using Saxon.Hej.value;
using Saxon.Hej.tree;

namespace Saxon.Eej.ee.stream.adjunct {

/**
 * A StreamingAdjunct for a accumulator-after() function call for a grounded accumulator; the function call is transformed as
 * if written accumulator-after(.).
 * The adjunct simply makes use of the capability, when the accumulator is grounded, of recalculating the value of the
 * accumulator after the specified element.
 */

    public class AccumulatorAfterStreamer : InspectionAdjunct, FeedMaker {

        /*@Nullable*/
        public override WatchMaker getWatchMaker(bool forGrouping) {
            // The argument is fixed to the context item, so the accumulator value is read after
            // the current element.
            Expression selection = new ContextItemExpression();
            return getInspectionWatchMaker(getExpression(), selection, forGrouping);
        }

        public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context) {
            return new Inner_ItemFeed_2(this, getExpression(), @out, context);
        }

        private class Inner_ItemFeed_2 : ItemFeed {
            private readonly AccumulatorAfterStreamer outerInstance;


            public Inner_ItemFeed_2(
                    AccumulatorAfterStreamer outerInstance, Expression arg1, ItemFeed arg2, XPathContext arg3) :
                base(arg1, arg2, arg3) {
                this.outerInstance = outerInstance;
            }

            /// <summary>
            /// Items are ignored; the result is computed only once the selected element has ended.
            /// </summary>
            public override void append(Item item) {

            }

            public override void endSelectedParentNode(Location locationId) {
                // At the end of the element the accumulator-after value is available, so the whole
                // expression is evaluated then and its items are pushed downstream.
                ItemFeed.processItems(getExpression().iterate(getContext()), getResultFeed());
            }
        }
    }
}
