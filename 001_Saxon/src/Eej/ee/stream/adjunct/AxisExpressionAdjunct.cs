/*
 * Decides how a single axis step behaves under streaming and builds the pattern and watch used to
 * select its nodes. computeStreamability maps the context posture and the axis to a result posture
 * and sweep, and the node test can refine that choice. toStreamingPattern turns subtree-axis steps
 * into a pattern relative to the context item. getWatchMaker uses the pattern-making helper to get
 * such a pattern and returns a factory for a Trigger on it, or null when no pattern can be made.
 * Rejected combinations record a reason naming the axis, the posture and the source line.
 */
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.pattern.nodetest;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using System.Collections.Generic;
using Saxon.Eej.ee.trans;
using Saxon.Hej.type.gnode;
namespace Saxon.Eej.ee.stream.adjunct
{
	/// <summary>
	/// A streaming adjunct for an AxisExpression
	/// </summary>
	public class AxisExpressionAdjunct : StreamingAdjunct
	{

		public override Pattern toStreamingPattern(Configuration config)
		{
			var path = (AxisExpression)getExpression();
			var axis = path.getAxis();
			try
			{
				// Only axes that stay inside the context node's subtree can be written as a
				// pattern; any other axis yields null.
				if (AxisInfo.isSubtreeAxis[axis])
				{
					// Rewrites the step as "./step" on a fresh copy, so the conversion does not
					// alter the original expression tree.
					return new SlashExpression(new ContextItemExpression(), path.copy(new RebindingMap())).toPattern(config, true);
				}
				else
				{
					return null;
				}
			}
			catch (XPathException)
			{
				return null;
			}
		}

		public override WatchMaker getWatchMaker(bool forGrouping)
		{
			var config = getConfiguration();
			IList<string> reasons = new List<string>();
			var pattern = StreamingPatternMaker.makeStreamingPattern(getExpression(), config, reasons);
			if (pattern != null)
			{
				return (WatchManager watchManager, ItemFeed output, XPathContext context) =>
				{
					// When grouping, a filter is placed before the output: position 1 passes and
					// any later match returns DONE, so only the first matching node is delivered.
					if (forGrouping)
					{
						output = new FilteringFeed(watchManager, output, context,
							new FilteringFeed.FilterLambda((Item item, int position) =>
							{
								return position == 1
									? FilteringFeed.FilterResult.MATCHES
									: FilteringFeed.FilterResult.DONE;
							}));
					}
					return new Trigger(pattern, output, context);
				};
			}
			else
			{
				// Null tells the caller that this step cannot be driven by a watch.
				return null;
			}
		}

		/**
		 * Compute the streamability of this expression
		 */
		public override PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, IList<string> reasons)
		{
			var path = (AxisExpression)getExpression();
			var pathPosture = contextInfo.getContextItemPosture();
			int axis = path.getAxis();
			NodeTest nodeTest = path.getNodeTest();
			// A missing node test is treated as matching any node, so the childless-kind checks
			// below still have an item type to examine.
			if (nodeTest == null)
			{
				nodeTest = AnyXNodeType.getInstance();
			}
			switch (pathPosture)
			{
				case Posture.GROUNDED:
					// E.g. doc(...)/x
					return PostureAndSweep.GROUNDED_AND_MOTIONLESS;

				case Posture.ROAMING:
					return PostureAndSweep.ROAMING_AND_FREE_RANGING;

				// From a climbing context only upward steps, self, attribute and namespace are
				// allowed, and none of them consumes the stream.
				case Posture.CLIMBING:
					switch (axis)
					{
						case AxisInfo.ANCESTOR:
						case AxisInfo.ANCESTOR_OR_SELF:
						case AxisInfo.PARENT:
						case AxisInfo.SELF:
							return new PostureAndSweep(Posture.CLIMBING, Sweep.MOTIONLESS);
						case AxisInfo.ATTRIBUTE:
						case AxisInfo.NAMESPACE:
							return new PostureAndSweep(Posture.STRIDING, Sweep.MOTIONLESS);
						default:
							addFreeRangingMessage(path, axis, pathPosture, reasons);
							return PostureAndSweep.ROAMING_AND_FREE_RANGING;
					}

				// From a striding context, child gives striding and consuming. Descendant is
				// striding only if the test selects nodes that cannot have children, such as
				// text(); otherwise the selected nodes may be nested, which gives crawling.
				case Posture.STRIDING:
					switch (axis)
					{
						case AxisInfo.ANCESTOR:
						case AxisInfo.ANCESTOR_OR_SELF:
						case AxisInfo.PARENT:
							return new PostureAndSweep(Posture.CLIMBING, Sweep.MOTIONLESS);
						case AxisInfo.ATTRIBUTE:
						case AxisInfo.NAMESPACE:
						case AxisInfo.SELF:
							return new PostureAndSweep(Posture.STRIDING, Sweep.MOTIONLESS);
						case AxisInfo.CHILD:
							return new PostureAndSweep(Posture.STRIDING, Sweep.CONSUMING);
						case AxisInfo.DESCENDANT:
						case AxisInfo.DESCENDANT_OR_SELF:
							if (Streamability.isChildlessNodeKind(nodeTest.getItemType()))
							{
								return new PostureAndSweep(Posture.STRIDING, Sweep.CONSUMING);
							}
							else
							{
								return new PostureAndSweep(Posture.CRAWLING, Sweep.CONSUMING);

							}
						default:
							addFreeRangingMessage(path, axis, pathPosture, reasons);
							return PostureAndSweep.ROAMING_AND_FREE_RANGING;
					}

				// From a crawling context, downward steps are allowed only for childless node
				// kinds. Other kinds break out of the switch, as do axes with no case, and both
				// reach the free-ranging result below.
				case Posture.CRAWLING:
					switch (axis)
					{
						case AxisInfo.ANCESTOR:
						case AxisInfo.ANCESTOR_OR_SELF:
						case AxisInfo.PARENT:
							return new PostureAndSweep(Posture.CLIMBING, Sweep.MOTIONLESS);
						case AxisInfo.ATTRIBUTE:
						case AxisInfo.NAMESPACE:
							return new PostureAndSweep(Posture.STRIDING, Sweep.MOTIONLESS);
						case AxisInfo.SELF:
							return new PostureAndSweep(Posture.CRAWLING, Sweep.MOTIONLESS);
						case AxisInfo.CHILD:
						case AxisInfo.DESCENDANT:
						case AxisInfo.DESCENDANT_OR_SELF:
							if (Streamability.isChildlessNodeKind(nodeTest.getItemType()))
							{
								return new PostureAndSweep(Posture.STRIDING, Sweep.CONSUMING);
							}
							else
							{
								break;
							}
					}
					addFreeRangingMessage(path, axis, pathPosture, reasons);
					return PostureAndSweep.ROAMING_AND_FREE_RANGING;

				default:
					return PostureAndSweep.ROAMING_AND_FREE_RANGING;
			}
		}

		private static void addFreeRangingMessage(Expression exp, int axis,
												  Posture contextPosture, IList<string> reasons)
		{
			// Messages are added only when the caller gathers reasons; a null list is ignored.
			if (reasons != null)
			{
				reasons.Add("Cannot use the " + AxisInfo.axisName[axis] +
					" axis when context posture is " + contextPosture.ToString() +
					" (line " + exp.getLocation().getLineNumber() + ")");
			}
		}
	}
}
