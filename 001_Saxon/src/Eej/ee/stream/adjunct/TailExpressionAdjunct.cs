using Saxon.Eej.ee.stream.feed;
using Saxon.Hej.expr;

namespace Saxon.Eej.ee.stream.adjunct
{
    /**
     * Streaming adjunct in the form of an event-handler for the tail() function
     */
    public class TailExpressionAdjunct : FilteringAdjunct
    {

        public override FilteringFeed.Filter makeFilter(XPathContext context, ItemFeed @out)
        {
            // Positions before start are skipped, and everything from start onward passes. The
            // filter never returns DONE, because the tail is unbounded.
            int start = ((TailExpression)getExpression()).getStart();
            return new FilteringFeed.FilterLambda((item, position) => {
                return position >= start ? FilteringFeed.FilterResult.MATCHES : FilteringFeed.FilterResult.SKIP;
            });
        }
    }
}
