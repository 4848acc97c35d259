using System;
using System.Collections.Generic;
using Saxon.Ejava.util;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.trans;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.validate;
using Saxon.Hej.@event;
using Saxon.Hej.expr;

using Saxon.Hej.expr.instruct;
using Saxon.Hej.om;
using Saxon.Ejava.util.function;
using Saxon.Hej.pattern;
using Saxon.Hej.value;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using SpecificFunctionType = Saxon.Hej.type.SpecificFunctionType;
using Saxon.Hej.expr.parser;
using Saxon.Eej.ee.stream.om;

namespace Saxon.Eej.ee.stream.adjunct {

    /**
     * A StreamingAdjunct for a function call in which the function's streamability category is absorbing.
     * The first operand will consume a document and return an atomized value; other arguments are passed by value
     * and may not be streamed (either fully-grounded, or contain no captured free-range variables)
     */

    public class AbsorbingFunctionCallAdjunct : TransmissionAdjunct {

        public override PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, IList<string> reasons)
        {
            if (reasons == null) {
                reasons = new List<string>();
            }
            UserFunctionCall call = (UserFunctionCall)getExpression();
            UserFunction fn = call.getFunction();
            // The operands are copied so that the usage changes below do not alter the call's own
            // operands.
            Operand[] ops = call.getOperanda().copy();
            // The first argument is provisionally marked as transmission so that its posture is
            // assessed as a streamed input.
            ops[0].setUsage(OperandUsage.TRANSMISSION);
            for (int i=1; i<ops.Length; i++) {
                // Other arguments take their usage from the declared parameter type, counting
                // parameters from the same index as the operands.
                ops[i].setUsage(Operand.typeDeterminedUsage(fn.getArgumentType(i).getPrimaryType()));
            }
            PostureAndSweep argument0 = Streamability.getStreamability(
                    call.getArg(0), contextInfo, reasons);
            // A crawling first argument could select nested nodes whose subtrees overlap, which an
            // absorbing function cannot consume in one pass.
            if (argument0.getPosture() == Posture.CRAWLING) {
                reasons.Add("The first argument to a function with streamability=absorbing must not have crawling posture");
                return PostureAndSweep.ROAMING_AND_FREE_RANGING;
            }
            ops[0].setUsage(OperandUsage.ABSORPTION);

            // The general rules are applied to the adjusted copy ops, not to call.operands().
            return Streamability.generalStreamabilityRules(call, ops, contextInfo, reasons);
        }

        /*@Nullable*/
        public override WatchMaker getWatchMaker(bool forGrouping) {
            Expression select = ((UserFunctionCall)getExpression()).getArg(0);
            Pattern selection = StreamingPatternMaker.makeStreamingPattern(select, getConfiguration(), null);
            // Without a streaming pattern for the first argument, no watch can be made and null is
            // returned.
            if (selection != null) {
                return (watchManager, @out, context) => {
                    AbsorbingFunctionCallAction feed =
                            new AbsorbingFunctionCallAction(getExpression(), @out, context);
                    feed.setWatchManager(watchManager);
                    Trigger t = new Trigger(selection, feed, context);
                    return t;
                   
                };
            } else {
                return null;
            }
        }

        /**
         * Make an ItemFeed used for processing the output of the feed on this adjunct
         *
         * @param watchManager for handling start and end element events
         * @param out       the place where the results are sent
         * @param context   the dynamic evaluation context
         * @return the constructed ItemFeed
         */

        public override ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context) {
            AbsorbingFunctionCallAction feed =
                    new AbsorbingFunctionCallAction(getExpression(), @out, context);
            feed.setWatchManager(watchManager);
            return feed;
        }

        private class AbsorbingFunctionCallAction : ItemFeed {
            private XPathContextMajor localContext;
            private WatchManager watchManager;
            private StreamableUserFunction targetFunction;
            private Watch innerWatch;

            private bool started = false;

            public AbsorbingFunctionCallAction(Expression functionCall, ItemFeed @out, XPathContext context) :
                base(functionCall, @out, context) {
            }

            /**
             * Open the feed, and release the resources allocated to it
             *
             * @param terminator the Terminator used by a Watch to tell the Action that it has no
             *                   more work to do. As well as receiving items by calling the append() method, the
             *                   Action must respond to a call on the close() method by ceasing execution and
             *                   terminating the pipeline that delivers items.
             * @throws XPathException if any dynamic error occurs
             */

            public override void open(Terminator terminator) {
                base.open(terminator);
                UserFunctionCall call = (UserFunctionCall)getExpression();
                call.makeElaborator();
                // The target component is resolved at run time from the context, so the function
                // actually invoked is the one that is streamed.
                Component target = call.getTargetComponent(getContext());
                targetFunction = (StreamableUserFunction)target.getActor();
                // The function body is inverted into push form before its watch is requested in
                // start().
                targetFunction.makeInversion();
                localContext = getContext().newContext();
                localContext.setCurrentComponent(target);
                // Arguments are evaluated eagerly when the feed opens; only slot 0 is later
                // replaced by each streamed node or item.
                Sequence[] actualArgs = call.evaluateArguments(getContext(), true);
                // The stack frame is set from the target function's own frame map, so the local
                // variable slots match its parameters.
                localContext.setStackFrame(targetFunction.getStackFrameMap(), actualArgs);
                started = false;
            }


            /**
             * Allocate the WatchManager
             *
             * @param watchManager a watch manager
             */

            public void setWatchManager(WatchManager watchManager) {
                this.watchManager = watchManager;
            }


            /*@Nullable*/
            public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId) {
                // Parameter slot 0 is bound to the streamed node before the inner watch is
                // created, so the function body sees it.
                localContext.setLocalVariable(0, node);
                bool first = !started;
                start();
                innerWatch.setAnchorNode(node);
                // The inner watch is registered with the watch manager only once; later nodes just
                // move its anchor.
                if (first) {
                    watchManager.addWatch(innerWatch, false);
                }
                return null;
            }

            private void start() {
                // The inner watch is built lazily on the first node or item, because localContext
                // only becomes available once the feed is opened.
                if (!started) {
                    started = true;
                    ComponentInversion inverter = targetFunction.getInversion();
                    innerWatch = inverter.getWatch(watchManager, getResultFeed(), localContext);
                    innerWatch.open(new Terminator());
                }
            }

            public override void append(Item item) {
                if (!hasFailed()) {
                    localContext.setLocalVariable(0, item);
                    start();
                    ((Trigger)innerWatch).getAction().append(item);
                }
            }

            public override void endSelectedParentNode(Location locationId) {

            }

            public override void close() {
                // start() runs even when nothing was received, so an empty input still executes
                // the function body once and innerWatch is never null here.
                start();
                innerWatch.close();
                watchManager.removeWatch(innerWatch);
            }
        }
    }
}
