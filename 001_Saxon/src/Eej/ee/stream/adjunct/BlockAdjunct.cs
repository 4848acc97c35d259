/*
 * Streams a Block whose single consuming operand is processed in streamed mode while the other
 * operands are evaluated directly. consumingArg holds that operand's index and is worked out again
 * before each watch or feed is made. BlockFeed keeps document order: operands before the consuming
 * one are evaluated at open, streamed items pass through append, and operands after it are
 * evaluated at close. Parent-node events go straight to the result feed.
 */
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
namespace Saxon.Eej.ee.stream.adjunct
{
	/// <summary>
	/// Streaming adjunct for a Block, used as a common utility by other adjuncts
	/// </summary>
	public class BlockAdjunct : TransmissionAdjunct, FeedMaker
	{
		/// <summary>
		/// -1 means no consuming operand is known. In that case open evaluates nothing and close
		/// evaluates every operand.
		/// </summary>
		private int consumingArg = -1;

		private class BlockFeed : ItemFeed
		{
			internal int consumingArg;

			public BlockFeed(Block exp, int arg, ItemFeed result, XPathContext context) : base(exp, result, context)
			{
				consumingArg = arg;
			}

			/// <summary>
			/// Example: with three operands and consumingArg 1, operand 0 is emitted here and
			/// operand 2 is emitted in close.
			/// </summary>
			public override void open(Terminator terminator)
			{
				base.open(terminator);
				var block = (Block)getExpression();
				var output = getNextOutputter();
				for (int i = 0; i < consumingArg; i++)
				{
					processItems(block.getOperanda()[i].getChildExpression().iterate(getContext()), output);
				}
			}

			public override void close()
			{
				var block = (Block)getExpression();
				var output = getNextOutputter();
				for (int i = consumingArg + 1; i < block.getOperanda().Length; i++)
				{
					processItems(block.getOperanda()[i].getChildExpression().iterate(getContext()), output);
				}
				// The output is closed only after the trailing operands, so their items still come
				// after the streamed ones.
				output.close();
			}
			
			public override void append(Item item)
			{
				getNextOutputter().append(item);
			}

			public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId)
			{
				return getResultFeed().startSelectedParentNode(node, locationId);
			}

			public override void endSelectedParentNode(Location locationId)
			{
				getResultFeed().endSelectedParentNode(locationId);
			}
		}

		public override WatchMaker getWatchMaker(bool forGrouping)
		{
			consumingArg = StreamingAdjunct.findConsumingArg(getExpression(), consumingArg);
			return base.getWatchMaker(forGrouping);
		}
	
		public override ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed output, XPathContext context)
		{
			consumingArg = StreamingAdjunct.findConsumingArg(getExpression(), consumingArg);
			return new BlockFeed((Block)getExpression(), consumingArg, output, context);
		}

	}
}
