/*
 * Streams fn:boolean by returning a Positive BooleanFnFeed, so the argument is reduced to its
 * effective boolean value while it is read.
 */
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;
using Saxon.Hej.om;

namespace Saxon.Eej.ee.stream.adjunct
{
	/// <summary>
	/// Streaming adjunct for the fn:boolean function
	/// </summary>
	public class BooleanFnStreamer : InspectionAdjunct, FeedMaker
	{

		public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed output, XPathContext context)
		{
			return new BooleanFnFeed.Positive(watchManager, getExpression(), output, context);
		}
	}
}
