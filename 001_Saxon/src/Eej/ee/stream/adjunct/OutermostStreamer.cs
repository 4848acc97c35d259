/*
 * Implements the outermost extension function as a streaming filter. The filter keeps a node only
 * if it is not a descendant of the last node kept. computeStreamability also raises a crawling
 * posture to striding.
 */
using System.Collections.Generic;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.trans;
using Saxon.Hej.expr;
using Saxon.Hej.om;

namespace Saxon.Eej.ee.stream.adjunct
{
    /**
     * Adjunct to implement the exsl:outermost extension function.
     */
    public class OutermostStreamer : FilteringAdjunct, FeedMaker
    {
        public override PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, IList<string> reasons) {
            var streamabilityOfFunction = base.computeStreamability(contextInfo, reasons);
            // Dropping every node that lies inside an earlier kept node leaves no nested nodes in
            // the output. That is why a crawling input gives a striding result here.
            if (streamabilityOfFunction.getPosture() == Posture.CRAWLING) {
                // Applying outermost() to a crawling expression gives a striding output
                return new PostureAndSweep(Posture.STRIDING, streamabilityOfFunction.getSweep());
            }

            return streamabilityOfFunction;
        }

        /// <summary>
        /// A new filter is made for each call, so the previous-node state starts empty each time.
        /// </summary>
        public override FilteringFeed.Filter makeFilter(XPathContext context, ItemFeed @out) {
            return new OutermostFilter();
        }

        private class OutermostFilter : FilteringFeed.Filter
        {
            private NodeInfo previous;

            /// <summary>
            /// The first node is always kept. A later node is kept only if the last kept node is
            /// not its ancestor-or-self. For example, with a, a/b, c: a is kept, a/b is skipped,
            /// and c is kept.
            /// </summary>
            public FilteringFeed.FilterResult matches(Item item, int position) {
                if (previous == null)
                {
                    previous = (NodeInfo) item;
                    return FilteringFeed.FilterResult.MATCHES;
                }

                // previous moves only when a node is kept, so the nested nodes of a kept node are
                // all measured against that kept node.
                if (!Hej.tree.util.Navigator.isAncestorOrSelf(previous, (NodeInfo) item))
                {
                    previous = (NodeInfo) item;
                    return FilteringFeed.FilterResult.MATCHES;
                }

                return FilteringFeed.FilterResult.SKIP;
            }
        }
    }
}
