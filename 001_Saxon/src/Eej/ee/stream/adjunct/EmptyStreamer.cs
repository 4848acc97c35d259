/*
 * Streams empty(). The first call to action emits false, and close emits true only if action was
 * never called. When the watch manager allows early exit, the first item closes the output and
 * stops the stream at once. closed keeps close() from closing the output a second time.
 */
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.stream.adjunct
{
	public class EmptyStreamer : InspectionAdjunct, FeedMaker
	{
		public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context)
		{
			return new EmptyExistenceFeed(getExpression(), @out, context, watchManager);
		}

		private class EmptyExistenceFeed : ExistenceFeed
		{
			internal bool found;
			internal bool closed;
			internal WatchManager watchManager;

			protected internal EmptyExistenceFeed(Expression exp, ItemFeed result, XPathContext context, WatchManager watchManager)
				: base(exp, result, context)
			{
				this.watchManager = watchManager;
			}

			public override void action()
			{
				if (!found)
				{
					getNextOutputter().append(BooleanValue.FALSE);
					found = true;
					if (watchManager.allowsEarlyExit())
					{
						closed = true;
						getNextOutputter().close();
						getTerminator().terminate();
					}
				}
			}

			public override void close()
			{
				if (!found)
				{
					getNextOutputter().append(BooleanValue.TRUE);
				}

				if (!closed)
				{
					getNextOutputter().close();
				}
			}
		}
	}
}
