/*
 * Streams deep-equal when one of the first two arguments is the consumed one. Each streamed item
 * is paired with the next item from an iterator over the other argument, and false is emitted at
 * the first mismatch. getWatchMaker and makeItemFeed both work out which argument is consuming. A
 * consuming third or later argument goes to the default feed maker. Input that is neither grounded
 * nor climbing is first copied through a CopyOfFeed.
 */
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;
using Saxon.Hej.expr.sort;
using Saxon.Hej.functions;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.tree.iter;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.stream.adjunct
{
	public class DeepEqualStreamer : StreamingAdjunct, FeedMaker
	{
		/// <summary>
		/// Stays -1 until findConsumingArg sets it; the previous value is passed back in on each
		/// call.
		/// </summary>
		private int consumingArg = -1;

		public override WatchMaker getWatchMaker(bool forGrouping)
		{
			consumingArg = findConsumingArg(getExpression(), consumingArg);
			return base.getWatchMaker(forGrouping);
		}

		public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context)
		{
			consumingArg = findConsumingArg(getExpression(), consumingArg);
			// Index 2 or above is the options argument, which needs no special comparison logic.
			if (consumingArg >= 2)
			{
				return getDefaultFeedMaker(consumingArg).makeItemFeed(watchManager, @out, context);
			}

			// compare directly if the consuming argument is grounded or climbing, otherwise copy its nodes first.
			SystemFunctionCall fc = (SystemFunctionCall)getExpression();
			Posture p = Streamability.getPosture(fc.getArg(consumingArg));
			if (p == Posture.GROUNDED || p == Posture.CLIMBING)
			{
				return new GroundedDeepEqualFeed(watchManager, fc, @out, context, consumingArg);
			}
			else
			{
				// Striding or crawling nodes are copied by CopyOfFeed before the comparing feed
				// sees them.
				ItemFeed delegateFeed = new GroundedDeepEqualFeed(watchManager, fc, @out, context, consumingArg);
				return new CopyOfFeed(watchManager, delegateFeed, context);
			}

		}

		private class GroundedDeepEqualFeed : ItemFeed
		{
			readonly WatchManager watchManager;
			readonly int consumingArg;
			readonly SequenceIterator other;
			readonly AtomicComparer comparer;
			bool done;
			bool closed;
			DeepEqual.DeepEqualOptions options;

			public GroundedDeepEqualFeed(WatchManager watchManager, SystemFunctionCall exp, ItemFeed result, XPathContext context, int consumingArg)
				: base(exp, result, context)
			{
				this.watchManager = watchManager;
				// Iterates the argument that is not streamed: 1 when the consuming argument is 0,
				// and 0 when it is 1.
				this.other = exp.getArg(1 - consumingArg).iterate(context);
				this.consumingArg = consumingArg;
				SystemFunctionCall fc = (SystemFunctionCall)getExpression();

				// A null or string third argument becomes a single-entry collation map, using the
				// default collation when it is null. Any other value is cast to a map.
				// Construction errors go through dynamicError.
				if (exp.getArity() > 2)
				{
				    Item third = exp.getArg(2).evaluateItem(context);
					MapItem options = third is StringValue || third == null
						? new SingleEntryMap(new StringValue("collation"),
						new StringValue(third == null
							? fc.getRetainedStaticContext().getDefaultCollationName()
							: third.getStringValue()), 40)
						: (MapItem)third;
					try
					{
						this.options = new DeepEqual.DeepEqualOptions(options, context, 31);
					}
					catch (XPathException e)
					{
						dynamicError(e);
					}
				}

				// Falls back to empty options when there is no third argument or building the
				// options failed.
				if (this.options == null)
				{
					try
					{
						this.options = new DeepEqual.DeepEqualOptions(EmptyMap.INSTANCE_40, context, 31);
					}
					catch (XPathException e)
					{
						dynamicError(e);
					}
				}
			}

			/// <summary>
			/// Example: streamed (a,b,c) against (a,b); on the third item other.next() returns
			/// null, so false is emitted. When the watch manager allows early exit, the output is
			/// closed and the stream is terminated at once.
			/// </summary>
			public override void append(Item item)
			{
				if (!done && !hasFailed())
				{
					Item otherItem = other.next();

					try
					{
						if (otherItem == null ||
							!DeepEqual.deepEqual(SingletonIterator.makeIterator(item),
								SingletonIterator.makeIterator(otherItem),
								getContext(), options))
						{
							getNextOutputter().append(BooleanValue.FALSE);
							done = true;
							if (watchManager.allowsEarlyExit())
							{
								closed = true;
								getNextOutputter().close();
								getTerminator().terminate();
							}
						}
					}
					catch (XPathException e)
					{
						dynamicError(e);
					}
				}
			}

			/// <summary>
			/// With no mismatch, the result is true only if the other sequence is also used up. For
			/// example, streamed (a) against (a,b) finds b left over, so it returns false. closed
			/// stops a second close after early exit.
			/// </summary>
			public override void close()
			{
				if (!done)
				{
					bool found = other.next() != null;
					getNextOutputter().append(BooleanValue.get(!found));
				}

				if (!closed)
				{
					getNextOutputter().close();
				}
			}

		}

	}
}
