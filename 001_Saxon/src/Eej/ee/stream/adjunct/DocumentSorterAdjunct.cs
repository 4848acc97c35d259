/*
 * Streams an expression that sorts its base expression's nodes into document order.
 * computeStreamability accepts a crawling, consuming base only if it can be written as a
 * motionless pattern. It records that pattern as the extra property "scanningPattern" on the base.
 * getWatchMaker later checks this property and hands off to the base expression's own adjunct.
 * makeItemFeed uses MixedPostureSorter for a striding base and AncestorArrangingFeed for any other
 * posture.
 */
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.trans;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.sort;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;
using Saxon.Hej.tree.iter;
using Saxon.Hej.tree.util;
using Saxon.Hej.z;
using System.Collections.Generic;
using Type = System.Type;

namespace Saxon.Eej.ee.stream.adjunct
{
	public class DocumentSorterAdjunct : TransmissionAdjunct, FeedMaker
	{
		public override PostureAndSweep computeStreamability(
				ContextItemStaticInfoEE contextInfo, IList<string> reasons)
		{
			DocumentSorter ds = (DocumentSorter)getExpression();
			Expression bd = ds.getBaseExpression();
			PostureAndSweep pas = Streamability.getStreamability(bd, contextInfo, reasons);

			// Crawling, consuming input is accepted only through a pattern that can find the same
			// nodes as they stream past.
			if (pas.getSweep() == Sweep.CONSUMING && pas.getPosture() == Posture.CRAWLING)
			{
				// OK, we are allowed to sort a crawling input because (a) the content is presumed to
				// be index-only, and (b) we can find the streaming equivalent of the scanning expression.

				Pattern scanningPattern = toStreamingPattern(getConfiguration());
				if (scanningPattern == null)
				{
					reasons.Add(needsSorting());
					reasons.Add("The expression " + bd +
										" cannot be used as a scanning expression, because it is not valid as a pattern");
					return PostureAndSweep.ROAMING_AND_FREE_RANGING;
				}

				if (scanningPattern.isMotionless())
				{
					// This marker is what getWatchMaker looks for, so computeStreamability must
					// run before getWatchMaker.
					bd.setExtraProperty("scanningPattern", scanningPattern);
					return pas;
				}

				reasons.Add(needsSorting());
				reasons.Add("The expression " + ds.getBaseExpression() +
									" cannot be used as a scanning expression, because as a pattern, it is not motionless");
				return PostureAndSweep.ROAMING_AND_FREE_RANGING;

			}
			else if (pas.getSweep() == Sweep.MOTIONLESS ||
									pas.getPosture() == Posture.GROUNDED ||
									pas.getPosture() == Posture.CLIMBING ||
									pas.getPosture() == Posture.STRIDING ||
									pas.getPosture() == Posture.CRAWLING)
			{
				return pas;
			}
			else
			{
				if (reasons != null)
				{
					reasons.Add("Expression " + ds.getBaseExpression().toShortString() + " requires sorting nodes into document order");
				}
				return PostureAndSweep.ROAMING_AND_FREE_RANGING;
			}
		}

		private string needsSorting()
		{
			return "Expression " + ((DocumentSorter)getExpression()).getBaseExpression().toShortString()
								 + " requires sorting nodes into document order";
		}

		public override Pattern toStreamingPattern(Saxon.Hej.Configuration config)
		{
			Expression bd = ((DocumentSorter)getExpression()).getBaseExpression();
			return Streamability.toStreamingPattern(bd, config);
		}

		public override WatchMaker getWatchMaker(bool forGrouping)
		{
			Expression bd = ((DocumentSorter)getExpression()).getBaseExpression();
			// Without the stored pattern there is no watch maker. With it, the base expression's
			// adjunct supplies one, with forGrouping set to false.
			if (bd.getExtraProperty("scanningPattern") != null)
			{
				return StreamingAdjunct.makeStreamingAdjunct(getConfiguration(), bd).getWatchMaker(false);
			}
			else
			{
				return null;
			}
		}

		public override ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context)
		{
			if (Streamability.getPosture(((DocumentSorter)getExpression()).getBaseExpression()) == Posture.STRIDING)
			{
				return new MixedPostureSorter(@out, context);
			}
			else
			{
				return new AncestorArrangingFeed(@out, context);
			}
		}

		/// <summary>
		/// Only operand 0 is fed through this adjunct's sorting feeds.
		/// </summary>
		public override FeedMaker getFeedMaker(int arg)
		{
			if (arg != 0)
			{
				return base.getFeedMaker(arg);
			}
			return this;
		}

		/// <summary>
		/// Puts nodes into document order when an ancestor can arrive after its descendants. A node
		/// is pushed while Navigator.isAncestorOrSelf(node, top) holds, and popping then yields
		/// outermost first. Example: c, then its parent b, then the root a give the stack [c,b,a].
		/// A later child d of b flushes a,b,c. If b arrives again after d, it is pushed, and at
		/// close it is skipped because mostRecentAtDepth already holds b at depth 1.
		/// </summary>
		private class AncestorArrangingFeed : ItemFeed
		{
			public IntHashMap<NodeInfo> mostRecentAtDepth = new IntHashMap<NodeInfo>();
			public Stack<NodeInfo> stack = new Stack<NodeInfo>();

			public AncestorArrangingFeed(ItemFeed @out, XPathContext context)
				: base(@out, context)
			{
			}


			public override void append(Item item)
			{
				NodeInfo node = (NodeInfo)item;
				if (stack.Count != 0 && Navigator.isAncestorOrSelf(node, stack.Peek()))
				{
					stack.Push(node);
				}
				else
				{
					flush();
					stack = new Stack<NodeInfo>();
					stack.Push(node);
				}
			}

			public override void close()
			{
				flush();
				base.close();
			}

			private void flush()
			{
				Outputter q = getNextOutputter();
				while (stack.Count != 0)
				{
					NodeInfo node = stack.Pop();
					int depth = depthOfNode(node);
					NodeInfo prev = mostRecentAtDepth.get(depth);
					// Skips a node equal to the last one emitted at the same depth, which removes
					// duplicates that arrive again as ancestors.
					if (prev == null || !prev.Equals(node))
					{
						q.append(node);
						mostRecentAtDepth.put(depth, node);
					}
				}
			}

			/// <summary>
			/// Counts parent steps up to the root, so a parentless node has depth 0.
			/// </summary>
			private int depthOfNode(NodeInfo n)
			{
				int depth = 0;
				while ((n = (NodeInfo)n.getParent()) != null)
				{
					depth++;
				}
				return depth;
			}
		}

		/// <summary>
		/// Streamed (fleeting) nodes pass on at once. All other items are kept until close, sorted
		/// into document order with the global order comparer, and emitted after every streamed
		/// item. Parent-node events are forwarded unchanged.
		/// </summary>
		private class MixedPostureSorter : ItemFeed
		{
			readonly IList<Item> groundedItems = new List<Item>();

			public MixedPostureSorter(ItemFeed @out, XPathContext context)
				: base(@out, context)
			{
			}

			public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId)
			{
				return getResultFeed().startSelectedParentNode(node, locationId);
			}

			public override void append(Item item)
			{
				if (item is FleetingNode)
				{
					getNextOutputter().append(item);
				}
				else
				{
					groundedItems.Add(item);
				}
			}

			public override void endSelectedParentNode(Location locationId)
			{
				getResultFeed().endSelectedParentNode(locationId);
			}

			public override void close()
			{
				DocumentOrderIterator dsdocOrder = new DocumentOrderIterator(
						new ListIterator.Of<Item>(groundedItems),
						GlobalOrderComparer.getInstance());
				Outputter next = getNextOutputter();
				SequenceTool.supply(dsdocOrder, next.append);
				base.close();
			}
		}
	}
}
