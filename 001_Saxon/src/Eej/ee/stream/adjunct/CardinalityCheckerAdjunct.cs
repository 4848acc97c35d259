/*
 * Streams a cardinality check by placing a CardinalityCheckingFeed between the operand's feed and
 * the output. Streamability is taken from the checked base expression, and getWatchMaker returns
 * null, so the checker is never driven by a watch of its own.
 */
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.trans;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.s9api;
namespace Saxon.Eej.ee.stream.adjunct
{
	/// <summary>
	/// Streaming adjunct for a CardinalityChecker
	/// </summary>
	public class CardinalityCheckerAdjunct : TransmissionAdjunct, FeedMaker
	{

		public override WatchMaker getWatchMaker(bool forGrouping)
		{
			return null;
		}

		public override PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, System.Collections.Generic.IList<string> reasons)
		{
			return Streamability.getStreamability(((CardinalityChecker)getExpression()).getBaseExpression(), contextInfo, reasons);
		}

		public override ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed output, XPathContext context)
		{
			return new CardinalityCheckingFeed(getExpression(), output, context);
		}
	}
}
