/*
 * Supplies the feed for a general comparison (A op B) when one operand is streamed. The singleton
 * operator, read each time a feed is made, picks the feed: "=" uses the equality feed, "!=" the
 * inequality feed, and every other operator the minimax feed.
 */
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;

namespace Saxon.Eej.ee.stream.adjunct;

public class GeneralComparisonAdjunct : StreamingAdjunct
{

    // Constructed for an expression A op B when there exists A that is streamable

    public override FeedMaker getFeedMaker(int streamedArg)
    {
        return new FeedMakerDelegate((watchManager, output, context) =>
        {
            // streamedArg is passed through unchanged, so each feed knows which operand carries
            // the stream.
            OperatorSymbol comparisonOperator = ((GeneralComparison)getExpression()).getSingletonOperator();

            if (comparisonOperator == OperatorSymbol.FEQ) 
            {
                return new GeneralComparisonEqualityFeed(watchManager, getExpression(), streamedArg, output, context);
            }
            if (comparisonOperator == OperatorSymbol.FNE)
            {
                return new GeneralComparisonInequalityFeed(watchManager, getExpression(), streamedArg, output, context);
            }
            return new GeneralComparisonMinimaxFeed(watchManager, getExpression(), streamedArg, output, context);
        });
    }

}
