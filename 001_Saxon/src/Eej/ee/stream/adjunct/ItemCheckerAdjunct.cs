/*
 * Streams an ItemChecker by passing items through an ItemCheckingFeed. Its streamability is that
 * of the base expression, unless a document-node type test forces it to roaming.
 */
using System.Collections.Generic;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.trans;
using Saxon.Hej.expr;
using Saxon.Hej.type;
using Saxon.Hej.type.gnode;

namespace Saxon.Eej.ee.stream.adjunct
{
    public class ItemCheckerAdjunct : TransmissionAdjunct, FeedMaker
    {

        public override PostureAndSweep computeStreamability(
            ContextItemStaticInfoEE contextInfo, IList<string> reasons)
        {
            ItemChecker itemChecker = (ItemChecker)getExpression();
            PostureAndSweep pas = Streamability.getStreamability(
                itemChecker.getBaseExpression(), contextInfo, reasons);
            // A document-node test needs look-ahead. A result whose posture is not roaming and
            // whose sweep is not free-ranging is therefore downgraded to roaming and free-ranging,
            // with a reason added when a list is given.
            if (pas.getPosture() != Posture.ROAMING && pas.getSweep() != Sweep.FREE_RANGING)
            {
                if (itemChecker.getRequiredType() is DocumentNodeType)
                {
                    // Reasons may be null here, as elsewhere.
                    if (reasons != null)
                    {
                        reasons.Add(
                            "The node-test " + itemChecker.getRequiredType() + " requires look-ahead");
                    }
                    return new PostureAndSweep(Posture.ROAMING, Sweep.FREE_RANGING);
                }
            }
            return pas;
        }

        /*@NotNull*/
        override public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed output, XPathContext context)
        {
            return new ItemCheckingFeed(getExpression(), output, context);
        }
    }
}
