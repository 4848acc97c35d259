using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;
namespace Saxon.Eej.ee.stream.adjunct
{
	/// <summary>
	/// Streaming adjunct for the Atomizer
	/// </summary>
	public class AtomizerAdjunct : ComposingAdjunct, FeedMaker
	{

		/// <summary>
		/// Create the composing action (the TypedValueFeed that sits beneath this expression in the Feed tree)
		/// </summary>
		/// <param name="watchManager">Not used</param>
		/// <param name="output">Represents the downstream part of the pipeline</param>
		/// <param name="context">evaluation context</param>
		/// <returns>the new composing feed</returns>
		public override ItemFeed makeComposingAction(WatchManager watchManager, ItemFeed output, XPathContext context)
		{
			// Both this composing action and makeItemFeed build the same TypedValueFeed, so
			// atomization behaves the same on either path.
			return new TypedValueFeed(output, context);
		}

		/// <summary>
		/// Construct a feed for a downstream action expression, given a feed for its first argument
		/// </summary>
		/// <param name="watchManager">WatchManager</param>
		/// <param name="output">Supplies input data. May be null if this argument is processed in motionless "sidecar" mode</param>
		/// <param name="context">Evaluation context</param>
		/// <returns>the constructed feed (providing input to the parent expression)</returns>
		public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed output, XPathContext context)
		{
			return new TypedValueFeed(output, context);
		}
	}
}
