/*
 * Streams a first-item selection as a filtering adjunct. Its filter keeps the item at position 1
 * and reports DONE for any later position.
 */
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.trans;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using System.Collections.Generic;
using static Saxon.Eej.ee.stream.feed.FilteringFeed;

namespace Saxon.Eej.ee.stream.adjunct
{
    public class FirstItemExpressionAdjunct: FilteringAdjunct, FeedMaker
    {
        public override PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, IList<string> reasons)
        {
            PostureAndSweep pas = base.computeStreamability(contextInfo, reasons);
            // A crawling posture from the base rules is changed to striding, keeping the sweep,
            // since only one item is ever kept.
            if (pas.getPosture() == Posture.CRAWLING)
            {
                return new PostureAndSweep(Posture.STRIDING, pas.getSweep());
            }
            return pas;
        }

        public override FilteringFeed.Filter makeFilter(XPathContext context, ItemFeed @out)
        {
            return new FilterLambda((item, position) => {
               // For example, position 2 returns DONE, signalling that no further item can match.
               return position == 1 ? FilterResult.MATCHES : FilterResult.DONE;
            });

        }
    }
}
