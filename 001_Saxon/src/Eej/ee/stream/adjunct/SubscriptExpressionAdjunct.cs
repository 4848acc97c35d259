using Saxon.Eej.ee.stream.feed;
using Saxon.Hej.expr;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.stream.adjunct
{
    // this adjunct supports the use case: $seq[subscript] where subscript is a
    // numeric expression; a subscript that is not a whole number selects nothing

    public class SubscriptExpressionAdjunct : FilteringAdjunct, FeedMaker
    {
        /// <summary>
        /// Only argument 0, the sequence, is filtered by this adjunct; the subscript argument is
        /// evaluated through the default feed.
        /// </summary>
        public override FeedMaker getFeedMaker(int arg) {
            if(arg != 0) {
                return getDefaultFeedMaker(arg);
            } else {
                return this;
            }
        }
        
        public override FilteringFeed.Filter makeFilter(XPathContext context, ItemFeed @out)
        {
            //  the first argument is the sequence $seq. The second is the subscript
            // the spec says: normalize the subscript using round()
            Expression subsExp = ((SubscriptExpression)getExpression()).getSubscriptExpression();
            NumericValue subsNumeric = (NumericValue)subsExp.evaluateItem(context);
            // A non-whole subscript becomes -1, and because positions start at 1 that selects
            // nothing. For example, 2.0 gives a filter over 2..2.
            int pos = subsNumeric.isWholeNumber() ? (int)subsNumeric.round(0).longValue() : -1;

            return new SubsequenceStreamer.SubsequenceFilter(pos, pos);
        }
    }
}
