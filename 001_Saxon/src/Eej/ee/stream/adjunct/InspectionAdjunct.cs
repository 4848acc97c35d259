using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.expr.sort;

namespace Saxon.Eej.ee.stream.adjunct
{
    /**
     * An Inspection Adjunct provides a method of getting a WatchMaker for the operand of an expression that
     * has exactly one operand with consuming sweep. The Inspection Adjunct provides a function that wraps the
     * contextual Feed within a Trigger, which examines the incoming Items or events and modified the behaviour of
     * its downstream Feed accordingly.
     */
    public abstract class InspectionAdjunct : StreamingAdjunct
    {

        /// <summary>
        /// Only the first operand with consuming sweep is watched; none is an error, and a
        /// non-incremental posture gives no watch maker.
        /// </summary>
        public override WatchMaker getWatchMaker(bool forGrouping)
        {
            Operand consumingOperand = null;
            foreach (Operand o in getExpression().operands())
            {
                if (Streamability.getSweep((o.getChildExpression())) == Sweep.CONSUMING)
                {
                    consumingOperand = o;
                    break;
                }
            }
            if (consumingOperand == null)
            {
                throw new XPathException("No consuming operand found");
            }
            Expression select = consumingOperand.getChildExpression();
            if (Streamability.isIncrementalPosture(Streamability.getPosture(select)))
            {
                return getInspectionWatchMaker(getExpression(), select, forGrouping);
            }
            return null;
        }


        /**
         * Get a WatchMaker for the consuming operand of this expression
         * @param parent the parent expression (which provides the feed maker for the inspection)
         * @param select the operand of that expression with a consuming sweep
         * @param forGrouping true if the watch will be used in a grouping context
         * @return the corresponding WatchMaker
         * @throws XPathException if a watch cannot be made (for example, if the operand is not streamable)
         */
        protected internal WatchMaker getInspectionWatchMaker(Expression parent, Expression select, bool forGrouping)
        {
            // When the operand reduces to a pattern, a Trigger filters events directly into the
            // inspection feed.
            Pattern selection = Streamability.toStreamingPattern(select, getConfiguration());
            FeedMaker feedMaker = getFeedMaker(0);
            if (selection != null)
            {
                return (watchManager, output, context) =>
                {
                    ItemFeed modified = feedMaker.makeItemFeed(watchManager, output, context);
                    return new Trigger(selection, modified, context);
                };
            }
            else
            {
                // Otherwise the operand's own watch maker is used, with the inspection feed as its
                // output.
                StreamingAdjunct sa = StreamingAdjunct.makeStreamingAdjunct(getConfiguration(), select);
                WatchMaker selectWM = sa.getWatchMaker(forGrouping);
                if (selectWM == null)
                {
                    // Without a watch for the operand there is no way to stream it.
                    throw new XPathException("No watch found for " + select.toShortString());
                }
                return (watchManager, output, context) =>
                {
                    ItemFeed modified = feedMaker.makeItemFeed(watchManager, output, context);
                    return selectWM(watchManager, modified, context);
                };
            }
        }
    }
}
