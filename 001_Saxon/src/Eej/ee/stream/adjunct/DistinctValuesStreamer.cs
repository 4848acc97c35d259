/*
 * Streams distinct-values over its first argument, passing each atomic item downstream only the
 * first time its match key is seen. Other arguments use the default feed maker. The collator comes
 * from the target function when it is a DistinctValues. Otherwise it is looked up in open from the
 * collation name in the last argument, and an unknown name raises FOCH0002.
 */
using System.Collections.Generic;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.sort;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.stream.adjunct
{
	public class DistinctValuesStreamer : StreamingAdjunct, FeedMaker
	{
		public override FeedMaker getFeedMaker(int arg)
		{
			if (arg != 0)
			{
				return getDefaultFeedMaker(arg);
			}
			return this;
		}


		public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context)
		{
			return new DistinctValuesFeed(getExpression(), @out, context);
		}

		private class DistinctValuesFeed : ItemFeed
		{
			private StringCollator collator;
			private HashSet<AtomicMatchKey> lookup;
			private readonly int implicitTimezone;

			internal DistinctValuesFeed(Expression expr, ItemFeed result, XPathContext context)
				: base(expr, result, context)
			{
				this.implicitTimezone = context.getImplicitTimezone();
				SystemFunction sf = ((SystemFunctionCall)expr).getTargetFunction();
				if (sf is DistinctValues)
				{
					collator = ((DistinctValues)sf).getStringCollator();
				}
			}

			public override void open(Terminator terminator)
			{
				// A new key set on each open, so separate evaluations never share seen values.
				lookup = new HashSet<AtomicMatchKey>(40);
				if (collator == null)
				{
					SystemFunctionCall functionCall = (SystemFunctionCall)getExpression();
					string collation = functionCall.getArg(functionCall.getArity() - 1).evaluateAsString(getContext()).ToString();
					collator = getContext().getConfiguration().getCollation(collation);
					if (collator == null)
					{
						dynamicError(new XPathException("Unknown collation " + collation, "FOCH0002"));
					}
				}

				getResultFeed().open(terminator);
			}

			public override void append(Item item)
			{
				if (!hasFailed())
				{
					AtomicValue av = (AtomicValue)item;
					// Every NaN maps to one shared key, so only the first NaN passes. Other values
					// are keyed through the collator and implicit timezone, so two strings equal
					// under the collation count as duplicates.
					AtomicMatchKey key = av.isNaN()
							? AtomicSortComparer.COLLATION_KEY_NaN
							: av.getXPathMatchKey(collator, implicitTimezone, 31);
					if (lookup.Add(key))
					{
						getNextOutputter().append(item);
					}
				}
			}
		}
	}
}
