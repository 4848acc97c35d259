/*
 * Supports streaming for a call to a user function with a deep-descent signature. It first decides
 * whether the call can stream, and if so it runs the function's inversion over the streamed first
 * argument. computeStreamability checks the first argument's posture, then the other arguments,
 * then the function body. getWatchMaker wraps the action in a Trigger that fires on a pattern
 * built from the first argument, while makeItemFeed returns the bare action. The action binds each
 * incoming node or item to parameter slot 0. It opens one inner watch from the function's
 * inversion on first use and registers that watch with the watch manager for each selected parent
 * node.
 */
using System;
using System.Collections.Generic;

using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.trans;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.s9api;
using Saxon.Hej.sxpath;
using Saxon.Hej.type;
using Saxon.Hej.type.gnode;
using Saxon.Hej.z;
using Type = System.Type;

namespace Saxon.Eej.ee.stream.adjunct
{
	/// <summary>
	/// Inversion logic for a called function with a deep-descent signature
	/// </summary>
	public class DeepDescentFunctionCallAdjunct : TransmissionAdjunct
	{
		///
		/// <summary>
		/// Generate a "sweep" action to handle the events of the child sequence of the context
		/// node that are notified to the user function.
		/// </summary>
		/// 
		private class DeepDescentFunctionCallAction : ItemFeed
		{
			/// <summary>
			/// Context that holds the target function's stack frame; slot 0 is overwritten with
			/// each incoming node or item before the inversion sees it.
			/// </summary>
			private XPathContextMajor localContext;
			private WatchManager watchManager;
			private StreamableUserFunction targetFunction;
			/// <summary>
			/// Built once by start() and reused for every parent node and item until the next open;
			/// started records whether it exists yet.
			/// </summary>
			private Watch innerWatch;
			private bool started = false;

			internal DeepDescentFunctionCallAction(Expression functionCall, ItemFeed @out, XPathContext context)
				: base(functionCall, @out, context)
			{
			}

			/// <summary>
			/// Resolves the target component, prepares the function's inversion and evaluates the
			/// arguments into a new stack frame. It must run before append or
			/// startSelectedParentNode, which rely on localContext and targetFunction. Clearing
			/// started makes each open build a fresh inner watch.
			/// </summary>
			public override void open(Terminator terminator)
			{
				base.open(terminator);

				Expression exp = getExpression();
				UserFunctionCall functionCall = (UserFunctionCall)exp;
				functionCall.makeElaborator();
				Component component = functionCall.getTargetComponent(getContext());
				targetFunction = (StreamableUserFunction)component.getActor();
				targetFunction.makeInversion();

				localContext = getContext().newContext();
				localContext.setCurrentComponent(component);
				Sequence[] args = functionCall.evaluateArguments(getContext(), true);
				localContext.setStackFrame(targetFunction.getStackFrameMap(), args);
				started = false;
			}


			/// <summary>
			/// Must be called before start(), because getWatch and addWatch use the manager; both
			/// creators below set it right after construction.
			/// </summary>
			public void setWatchManager(WatchManager watchManager)
			{
				this.watchManager = watchManager;
			}


			/// <summary>
			/// Binds the node to parameter 0 and anchors the inner watch at it. Adding the watch to
			/// the manager lets it see the node's descendant events. Returning null means no
			/// receiver is handed back for the node's events.
			/// </summary>
			public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId)
			{
				localContext.setLocalVariable(0, node);
				start();
				innerWatch.setAnchorNode(node);
				watchManager.addWatch(innerWatch, false);
				return null;
			}

			/// <summary>
			/// Builds the inner watch on first need only. It writes to this feed's result feed, so
			/// the inversion's output goes downstream without passing through this action.
			/// </summary>
			private void start()
			{
				if (!started)
				{
					started = true;

					ComponentInversion inversion = targetFunction.getInversion();
					innerWatch = inversion.getWatch(watchManager, getResultFeed(), localContext);
					innerWatch.open(new Terminator());
				}
			}

			/// <summary>
			/// Handles items that arrive whole rather than as a parent node. Each item is bound to
			/// parameter 0 and given to the action of the inner watch, which is cast to Trigger
			/// here. Nothing is done once the feed has failed.
			/// </summary>
			public override void append(Item item)
			{
				if (!hasFailed())
				{
					localContext.setLocalVariable(0, item);
					start();
					((Trigger)innerWatch).getAction().append(item);

				}
			}

			/// <summary>
			/// Unregisters the watch added in startSelectedParentNode, so it stops receiving events
			/// once the node ends; it stays open for the next node.
			/// </summary>
			public override void endSelectedParentNode(Location locationId)
			{
				watchManager.removeWatch(innerWatch);
			}

			/// <summary>
			/// Calls start() first, so the inner watch exists and is closed even when no node or
			/// item ever arrived.
			/// </summary>
			public override void close()
			{
				start();
				innerWatch.close();
				base.close();
			}

		}

		/// <summary>
		/// Checks run in order, and the first failure adds a reason and returns
		/// ROAMING_AND_FREE_RANGING. A null reasons list is replaced by a local list so the Add
		/// calls cannot fail. On success, a grounded first argument gives a grounded result;
		/// otherwise the result takes its posture from the first argument and is consuming or keeps
		/// that argument's sweep.
		/// </summary>
		public override PostureAndSweep computeStreamability(
				ContextItemStaticInfoEE contextInfo, IList<string> reasons)
		{
			if (reasons == null)
			{
				reasons = new List<string>();
			}
			Expression expr = getExpression();
			UserFunctionCall fc = (UserFunctionCall)expr;
			UserFunction fn = fc.getFunction();
			// The first operand is marked as transmission, and each later operand gets a usage
			// derived from the declared type of the matching parameter.
			Operand[] argOps = fc.getOperanda().copy();
			argOps[0].setUsage(OperandUsage.TRANSMISSION);
			for (int i = 1; i < argOps.Length; i++)
			{
				argOps[i].setUsage(Operand.typeDeterminedUsage(fn.getArgumentType(i).getPrimaryType()));
			}

			// The first argument of a deep-descent function
			// must have striding or grounded posture.

			PostureAndSweep args0PAS = Streamability.getStreamability(fc.getArg(0), contextInfo, reasons);
			Posture args0Posture = args0PAS.getPosture();
			if (args0Posture != Posture.STRIDING && args0Posture != Posture.GROUNDED)
			{
				reasons.Add("Posture of first argument to a deep-descent function must be striding or grounded");
				return PostureAndSweep.ROAMING_AND_FREE_RANGING;
			}
			// other arguments, such as an item type, must be grounded and motionless
			for (int i = 1; i < fc.getArity(); i++)
			{
				// The whole posture-and-sweep pair must equal GROUNDED_AND_MOTIONLESS, so for
				// example a grounded but consuming second argument is rejected.
				if (Streamability.getStreamability(fc.getArg(i), contextInfo, reasons) != PostureAndSweep.GROUNDED_AND_MOTIONLESS)
				{
					reasons.Add("Posture of the second and subsequent arguments to a deep-descent function must (for now) be grounded and motionless");
					return PostureAndSweep.ROAMING_AND_FREE_RANGING;
				}
			}

			// A grounded first argument keeps its own sweep, and the body is not examined at all.
			if (args0Posture == Posture.GROUNDED)
			{
				// best we can do is consume the striding arg, then deep-descend it in-memory
				return new PostureAndSweep(Posture.GROUNDED, args0PAS.getSweep());
			}


			// It must act as a filter on its streamed argument
			PostureAndSweep bodyPAS = Streamability.getStreamability(fn.getBody(), contextInfo, reasons);
			if (bodyPAS.getPosture() != Posture.CRAWLING)
			{
				reasons.Add("The body of the deep-descent function must have crawling posture");
				return PostureAndSweep.ROAMING_AND_FREE_RANGING;
			}
			if (bodyPAS.getSweep() == Sweep.FREE_RANGING)
			{
				reasons.Add("The body of the deep-descent function must have motionless or consuming sweep");
				return PostureAndSweep.ROAMING_AND_FREE_RANGING;
			}

			TypeHierarchy th = getConfiguration().getTypeHierarchy();
			ItemType deepParam = fn.getArgumentType(0).getPrimaryType();
			// True when the first parameter's declared type overlaps document or element nodes;
			// for a parameter declared xs:string both relationships are DISJOINT, so this is
			// false.
			bool deepAcceptsNodes = th.relationship(deepParam, NodeKindType.DOCUMENT) != Affinity.DISJOINT ||
										th.relationship(deepParam, NodeKindType.ELEMENT) != Affinity.DISJOINT;
			ItemType briefType = fc.getArg(0).getItemType();
			bool briefSupplyNodes = th.relationship(briefType, NodeKindType.DOCUMENT) != Affinity.DISJOINT ||
										th.relationship(briefType, NodeKindType.ELEMENT) != Affinity.DISJOINT;
			// Example: a first argument of type element() passed to a parameter of type node()
			// makes both flags true, giving the argument's posture with CONSUMING sweep. With an
			// xs:string parameter, the first argument's own posture and sweep are returned.
			if (deepAcceptsNodes && briefSupplyNodes)
			{
				// If the inner function accepts nodes onto the stack, then these nodes must be
				// consumed.
				return new PostureAndSweep(args0Posture, Sweep.CONSUMING);
			}
			else
			{
				return args0PAS;
			}
		}

		public override WatchMaker getWatchMaker(bool forGrouping)
		{
			Expression arg = ((UserFunctionCall)getExpression()).getArg(0);
			// If the first argument cannot be turned into a streaming pattern, there is no watch
			// maker.
			Pattern selection = StreamingPatternMaker.makeStreamingPattern(arg, getConfiguration(), null);
			if (selection != null)
			{
				// Each call builds a new action and Trigger, so watches never share an action's
				// state.
				return (watchManager, @out, context) => {
					DeepDescentFunctionCallAction action =
											new DeepDescentFunctionCallAction(getExpression(), @out, context);
					action.setWatchManager(watchManager);
					return new Trigger(selection, action, context);
				};
			}
			else
			{
				return null;
			}
		}


		/// <summary>
		/// Returns the action without a Trigger, so it receives items and parent-node events
		/// straight from the upstream feed.
		/// </summary>
		public override ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context)
		{
			DeepDescentFunctionCallAction action =
									new DeepDescentFunctionCallAction(getExpression(), @out, context);
			action.setWatchManager(watchManager);
			return action;
		}
	}
}
