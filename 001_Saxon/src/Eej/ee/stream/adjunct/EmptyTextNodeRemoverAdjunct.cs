/*
 * Streams the expression that drops zero-length text nodes. makeItemFeed skips text nodes whose
 * string value is empty and passes every other item through. For a consuming expression,
 * getWatchMaker builds a Trigger that sends nodes matched by a pattern from the base expression to
 * a SimpleContentFeed.
 */
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.pattern;

namespace Saxon.Eej.ee.stream.adjunct
{
	public class EmptyTextNodeRemoverAdjunct : StreamingAdjunct, FeedMaker
	{
		public override WatchMaker getWatchMaker(bool forGrouping)
		{
			EmptyTextNodeRemover forExpression = (EmptyTextNodeRemover)getExpression();
			// Non-consuming expressions, and base expressions with no streaming pattern, get no
			// watch maker.
			if (Streamability.getSweep(forExpression) == Sweep.CONSUMING)
			{
				Expression baseExp = forExpression.getBaseExpression();

				Pattern selection = StreamingPatternMaker.makeStreamingPattern(baseExp, getConfiguration(), null);
				if (selection != null)
				{
					return (watchManager, @out, context) => {
						SimpleContentFeed action = new SimpleContentFeed(@out);
						Trigger watch = new Trigger(selection, action, context);
						// The trigger takes its pipeline configuration from the watch manager that
						// created it.
						watch.setPipelineConfiguration(watchManager.getPipelineConfiguration());
						return watch;
					};
				}
				else
				{
					return null;
				}
			}
			else
			{
				return null;
			}
		}

		public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context)
		{
			return new FilteringFeed(watchManager, @out, context,
									new FilteringFeed.FilterLambda((item, position) => AdjacentTextNodeMerger.isTextNode(item) &&
																	 item.getUnicodeStringValue().isEmpty()
													? FilteringFeed.FilterResult.SKIP
													: FilteringFeed.FilterResult.MATCHES));
		}
	}
}
