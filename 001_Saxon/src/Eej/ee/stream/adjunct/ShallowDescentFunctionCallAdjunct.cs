/*
 * Analyses and runs a user function call whose first argument is streamed. computeStreamability
 * accepts the call only when the first argument is striding or grounded, all later arguments are
 * grounded, at most one side is consuming and nothing is free-ranging. At run time a
 * ShallowDescentFunctionCallAction does the work, reached either through a Trigger on the first
 * argument's pattern or directly as an item feed. It binds each selected node or item to slot 0 of
 * the function's stack frame and runs the function's inverted body as one inner watch.
 */
using System;
using System.Collections.Generic;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.trans;
using Sequence = Saxon.Hej.om.Sequence;
using Trigger = Saxon.Eej.ee.stream.watch.Trigger;

namespace Saxon.Eej.ee.stream.adjunct {
   
    public class ShallowDescentFunctionCallAdjunct : TransmissionAdjunct {

        /**
         * Determine the streamability of a function call
         * @param contextInfo information about the context item
         * @param reasons If streaming is unsafe, this list can be used to return the explanation
         */

        public override PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, IList<string> reasons) {
            // A local list replaces a null reasons, so the Add calls below need no null checks;
            // the caller then never sees those reasons.
            if (reasons == null) {
                reasons = new List<string>();
            }

            UserFunctionCall ufc = (UserFunctionCall)getExpression();
            UserFunction fn = ufc.getFunction();

            PostureAndSweep argPS0 = Streamability.getStreamability(ufc.getArg(0), contextInfo, reasons);
            Posture posture0 = argPS0.getPosture();
            // Any other posture of the first argument rejects the call outright, before later
            // arguments are examined.
            if (posture0 != Posture.STRIDING && posture0 != Posture.GROUNDED) {
                reasons.Add("Posture of first argument to a shallow-descent function must be striding or grounded");
                return PostureAndSweep.ROAMING_AND_FREE_RANGING;
            }
            // This stays the result when the call has one argument, or when every later argument
            // is already grounded and motionless.
            PostureAndSweep otherArgStreamability = PostureAndSweep.GROUNDED_AND_MOTIONLESS;
            if (ufc.getOperanda().getNumberOfOperands() > 1) {
                RebindingMap map = new RebindingMap();
                Expression[] otherArgs = new Expression[ufc.getOperanda().getNumberOfOperands() - 1];
                // first is set when any later argument is not grounded and motionless, and only
                // then are the combined rules below run.
                bool first = false;
                for (int i = 0; i < otherArgs.Length; i++) {
                    Expression arg = ufc.getArg(i + 1);
                    if (!Streamability.getStreamability(arg, contextInfo, reasons).Equals(PostureAndSweep.GROUNDED_AND_MOTIONLESS)) {
                        first = true;
                    }
                    // Each copy shares one RebindingMap and is later placed in a new Block, so the
                    // later arguments can be judged together as operands of one expression.
                    otherArgs[i] = arg.copy(map);
                }

                if (first) {
                    Block b = new Block(otherArgs);
                    IList<Operand> operands = new List<Operand>(otherArgs.Length);
                    for (int i = 0; i < otherArgs.Length; i++) {
                        OperandRole baseRole = ufc.getOperanda().getOperand(i + 1).getOperandRole();
                        // The argument type index is i + 1 because index 0 is the streamed first
                        // argument; the usage comes from the declared parameter type.
                        OperandUsage usage = Operand.typeDeterminedUsage(fn.getArgumentType(i + 1).getPrimaryType());
                        OperandRole role2 = new OperandRole(baseRole.getProperties(), usage);
                        Operand o2 = new Operand(otherArgs[i], b, role2);
                        operands.Add(o2);
                    }
                    otherArgStreamability = Streamability.generalStreamabilityRules(b, operands, contextInfo, reasons);
                }

            }
            // The checks run in order. A non-grounded later argument is rejected first, then two
            // consuming sides, then any free-ranging side. For example, a consuming first argument
            // plus a consuming later argument fails at the second check.
            if (otherArgStreamability.getPosture() != Posture.GROUNDED) {
                reasons.Add("Arguments after the first must be grounded");
                return PostureAndSweep.ROAMING_AND_FREE_RANGING;
            }
            if (argPS0.getSweep() == Sweep.CONSUMING && otherArgStreamability.getSweep() == Sweep.CONSUMING) {
                reasons.Add("More than one argument is consuming");
                return PostureAndSweep.ROAMING_AND_FREE_RANGING;
            }
            if (argPS0.getSweep() == Sweep.FREE_RANGING || otherArgStreamability.getSweep() == Sweep.FREE_RANGING) {
                reasons.Add("All arguments must be streamable");
                return PostureAndSweep.ROAMING_AND_FREE_RANGING;
            }
            // A grounded first argument makes the whole call grounded, with the wider of the two
            // sweeps.
            if (posture0 == Posture.GROUNDED) {
                return new PostureAndSweep(Posture.GROUNDED, Streamability.wider(argPS0.getSweep(), otherArgStreamability.getSweep()));
            }

            // If the declared parameter type cannot hold a document or element node, the call
            // keeps the first argument's own sweep.
            if (fn.getArgumentType(0).getPrimaryType().getUType().intersection(UType.DOCUMENT.union(UType.ELEMENT)).Equals(UType.VOID)) {
                return new PostureAndSweep(posture0, argPS0.getSweep());
            }
            // The same applies when the actual argument's static type excludes documents and
            // elements.
            if (ufc.getArg(0).getItemType().getUType().intersection(UType.DOCUMENT.union(UType.ELEMENT)).Equals(UType.VOID)) {
                return new PostureAndSweep(posture0, argPS0.getSweep());
            }
            // Otherwise a document or element may reach the function, and the call is deemed
            // consuming.
            return new PostureAndSweep(posture0, Sweep.CONSUMING);
        }

        public override WatchMaker getWatchMaker(bool forGrouping) {
            Expression selectorExp = ((UserFunctionCall) getExpression()).getArg(0);
            // Without a streaming pattern for the first argument no watch can be built, and null
            // is returned.
            Pattern selection = StreamingPatternMaker.makeStreamingPattern(selectorExp, getConfiguration(), null);
            if (selection != null) {
                return new WatchMaker((watchManager, @out, context) => {
                    ShallowDescentFunctionCallAction action = new ShallowDescentFunctionCallAction(getExpression(), @out, context);
                    // The watch manager must be set before any event arrives, because start uses
                    // it to build the inner watch.
                    action.setWatchManager(watchManager);
                    return new Trigger(selection, action, context);
                });
            } else {
                return null;
            }
        }

        public override ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context) {
            ShallowDescentFunctionCallAction action = new ShallowDescentFunctionCallAction(getExpression(), @out, context);
            action.setWatchManager(watchManager);
            return action;
        }

        /// <summary>
        /// open fills targetFunction and localContext. start creates innerWatch once, guarded by
        /// started, and open resets that flag.
        /// </summary>
        private class ShallowDescentFunctionCallAction : ItemFeed {
            private StreamableUserFunction targetFunction;
            private XPathContextMajor localContext;
            private WatchManager watchManager;
            private Watch innerWatch;
            private bool started = false;

            public ShallowDescentFunctionCallAction(Expression functionCall, ItemFeed @out, XPathContext context)
                : base(functionCall, @out, context) {
            }

            /**
             * Make a copy of the context and set the focus from the arguments
             */

            public override void open(Terminator terminator) {
                base.open(terminator);
                UserFunctionCall ufc = (UserFunctionCall)getExpression();
                // The elaborator is made before the target component is resolved, and the target's
                // inversion is prepared before its watch is requested in start.
                ufc.makeElaborator();
                Component target = ufc.getTargetComponent(getContext());
                targetFunction = (StreamableUserFunction) target.getActor();
                targetFunction.makeInversion();
                localContext = getContext().newContext();
                localContext.setCurrentComponent(target);
                Sequence[] args = ufc.evaluateArguments(getContext(), true);

                // The stack frame holds the evaluated arguments. Slot 0 is overwritten later with
                // each streamed node or item.
                localContext.setStackFrame(targetFunction.getStackFrameMap(), args);
                started = false;
            }

            public void setWatchManager(WatchManager watchManager) {
                this.watchManager = watchManager;
            }

            public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId) {
                // The node goes into slot 0 before start, so the inner watch sees it. The watch is
                // then anchored on that node and registered with the watch manager.
                localContext.setLocalVariable(0, node);
                start();
                innerWatch.setAnchorNode(node);
                watchManager.addWatch(innerWatch, false);
                return null;
            }

            private void start() {
                if (!started) {
                    started = true;
                    ComponentInversion inverted = targetFunction.getInversion();
                    innerWatch = inverted.getWatch(watchManager, getResultFeed(), localContext);
                    innerWatch.open(new Terminator());
                }
            }

            /// <summary>
            /// Items are ignored once the feed has failed. The cast requires the inverted watch to
            /// be a Trigger, and the item is passed straight to its action.
            /// </summary>
            public override void append(Item item) {
                if (!hasFailed()) {
                    localContext.setLocalVariable(0, item);
                    start();
                    ((Trigger) innerWatch).getAction().append(item);
                }
            }

            public override void endSelectedParentNode(Location locationId) {
                // The inner watch is removed when the selected node ends, and added again for the
                // next node.
                watchManager.removeWatch(innerWatch);
            }

            public override void close() {
                // start runs here so an inner watch exists to close even when no node or item was
                // ever selected.
                start();
                innerWatch.close();
                base.close();
            }
        }
    }
}
