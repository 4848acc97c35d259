/*
 * Streams xsl:choose. When no condition consumes the stream, getWatchMaker returns a factory that
 * tests the conditions in order and streams only the chosen action: a consuming action through a
 * cached inversion, a motionless one evaluated directly. When one condition consumes the stream, a
 * feed chain instead reduces that condition's streamed value to a boolean and picks the action
 * from it. The first consuming condition is found lazily and cached, along with its inversion.
 */
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
namespace Saxon.Eej.ee.stream.adjunct
{
	/// <summary>
	/// Streaming adjunct for a Choose
	/// </summary>
	public class ChooseAdjunct : TransmissionAdjunct
	{

		/// <summary>
		/// -2 means not yet computed, -1 means no condition consumes the stream, and any other
		/// value is the index of the first consuming condition.
		/// </summary>
		internal int consumingCondition = -2;
		internal Inversion invertedCondition;
		/// <summary>
		/// One slot per branch, filled the first time that branch's consuming action is chosen and
		/// reused on later evaluations.
		/// </summary>
		internal Inversion[] actionInversions;

		public override void setExpression(Expression expression)
		{
			base.setExpression(expression);
			actionInversions = new Inversion[((Choose)getExpression()).size()];
		}

		private int getConsumingCondition()
		{
			if (consumingCondition == -2)
			{
				consumingCondition = -1;
				var conditionOperands = ((Choose)getExpression()).conditions();
				int i = 0;
				foreach (Operand condition in conditionOperands)
				{
					if (Streamability.getSweep(condition.getChildExpression()) == Sweep.CONSUMING)
					{
						consumingCondition = i;
						invertedCondition = Inversion.invertExpression(condition.getChildExpression(), false);
						break;
					}
					i++;
				}
			}
			return consumingCondition;
		}

		public override WatchMaker getWatchMaker(bool forGrouping)
		{
			Choose exp = (Choose)getExpression();
			if (getConsumingCondition() < 0)
			{
				// If this Choose (or If) has no streamed condition, then we evaluate it in warming-up mode, and
				// then return a Trigger to process the matching action branch in streaming mode.

				return (WatchManager watchManager, ItemFeed output, XPathContext context) =>
				{
					var conditions = exp.getConditionEvaluators();
					// The output is opened here with a fresh terminator before being wrapped in
					// NoOpenFeed.
					output.open(new Terminator());
					output = new NoOpenFeed(output, context);
					for (int i = 0; i < exp.size(); i++)
					{
						if (conditions[i](context))
						{
							Expression action = exp.getAction(i);
							if (Streamability.getSweep(action) == Sweep.CONSUMING)
							{
								var inv = actionInversions[i];
								if (inv == null)
								{
									inv = Inversion.invertExpression(action, forGrouping);
									actionInversions[i] = inv;
								}
								// The watch of the chosen consuming action replaces the trigger
								// below, and the remaining conditions are not tested.
								return inv.getWatch(watchManager, output, context);
							}
							else
							{
								// A motionless action is evaluated at once and its items are
								// written straight to the output.
								SequenceTool.supply(action.iterate(context), output.append);
								break;
							}
						}
					}
					// Reached when no branch matched or when a motionless branch was written.
					// ErrorType has no instances, so this trigger's pattern matches no streamed
					// node.
					return new Trigger(new ItemTypePattern(ErrorType.getInstance()),
							new FilteringFeed(watchManager, output, context, FilteringFeed.OpaqueFilter),
							context);
				};
			}
			return null;
		}

		public override Trigger makeTransmissionFlow(WatchManager watchManager,
												   Expression exp,
												   ItemFeed output,
												   XPathContext context)
		{
			WatchMaker wm = getWatchMaker(false);
			if (wm != null)
			{
				return wm(watchManager, output, context);
			}
			else
			{
				// A null watch maker means a condition consumes the stream, which this
				// transmission flow cannot handle.
				throw new XPathException("Choose expression too complex for streaming", "XTSE3430");
			}
		}

		public override ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed output, XPathContext context)
		{
			// The argument is ignored by getFeedMaker; only the consuming condition matters.
			FeedMaker fm = getFeedMaker(-1);
			return fm.makeItemFeed(watchManager, output, context);
		}

		public override FeedMaker getFeedMaker(int arg)
		{
			if (getConsumingCondition() >= 0)
			{
				return new FeedMakerForConsumingCondition(this, getConsumingCondition());
			}
			else
			{
				throw new XPathException("Streaming xsl:choose: expecting a watch");
			}
		}

		class ItemFeedForConsumingCondition : ItemFeed
		{

			int consumingCondition;
			bool matched;

			internal Hej.expr.elab.BooleanEvaluator[] booleanEvaluators;

			public ItemFeedForConsumingCondition(Expression expression, int consumingCondition, ItemFeed output, XPathContext context) : base(expression, output, context)
			{
				this.consumingCondition = consumingCondition;
			}

			/// <summary>
			/// Conditions before the consuming one are evaluated directly, and the first true one
			/// runs its action and sets matched, so the streamed result is ignored later.
			/// </summary>
			public override void open(Terminator terminator)
			{
				var choose = (Choose)getExpression();
				booleanEvaluators = choose.getConditionEvaluators();
				base.open(terminator);
				for (int i = 0; i < consumingCondition; i++)
				{
					if (booleanEvaluators[i](getContext()))
					{
						processItems(choose.getAction(i).iterate(getContext()), getNextOutputter());
						matched = true;
						break;
					}
				}
			}
			/// <summary>
			/// Receives the single boolean from the BooleanFnFeed ahead of this feed. Example: with
			/// the consuming condition at index 1, condition 0 false, a streamed false and
			/// condition 2 true, action 2 runs.
			/// </summary>
			public override void append(Item item)
			{
				bool truth = ((BooleanValue)item).getBooleanValue();
				var choose = (Choose)getExpression();
				Expression action = null;
				if (!matched)
				{
					if (truth)
					{
						action = choose.getAction(consumingCondition);
					}
					else
					{
						for (int i = consumingCondition + 1; i < choose.size(); i++)
						{
							if (booleanEvaluators[i](getContext()))
							{
								action = choose.getAction(i);
								break;
							}
						}
					}
				}
				if (action != null)
				{
					processItems(action.iterate(getContext()), getNextOutputter());
				}
			}
		}

		class FeedMakerForConsumingCondition : FeedMaker
		{
			private ChooseAdjunct chooseAdjunct;
			private Choose expression;
			private int consumingCondition;

			public FeedMakerForConsumingCondition(ChooseAdjunct adjunct, int consumingCondition)
			{
				chooseAdjunct = adjunct;
				expression = (Choose)adjunct.getExpression();
				this.consumingCondition = consumingCondition;
			}
			public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed output, XPathContext context)
			{
				ItemFeed itemsToBoolean = new ItemFeedForConsumingCondition(expression, consumingCondition, output, context);
				// Chain: streamed items go to BooleanFnFeed.Positive, which sends one boolean to
				// ItemFeedForConsumingCondition, which writes the chosen action's items to output.
				return new BooleanFnFeed.Positive(watchManager, expression, itemsToBoolean, context);
			}
		}
	}
}
