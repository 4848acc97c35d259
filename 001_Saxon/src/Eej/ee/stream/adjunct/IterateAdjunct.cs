/*
 * Decides whether an xsl:iterate instruction can be streamed and builds the runtime machinery that
 * streams it. computeStreamability first requires the parameter initializers and the on-completion
 * expression to be motionless, then applies the for-each rule to the rest. getWatchMaker prepares
 * a pattern, adjunct and optional body inversion once, and returns a factory that creates a new
 * IterateAction for each evaluation. That action is attached either to a pattern Trigger or to the
 * select expression's own transmission flow. makeItemFeed returns the same kind of IterateAction
 * when items are fed to the instruction directly.
 */
using System;
using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.trans;
using Saxon.Hej.trans;

namespace Saxon.Eej.ee.stream.adjunct
{
    ///
    /// Adjunct for an xsl:iterate instruction
    ///
 public class IterateAdjunct : TransmissionAdjunct, FeedMaker
    {
        /// <summary>
        /// Checks run in order and stop at the first failure. Each failure records its reason only
        /// when a reasons list was supplied; with a null list the message is simply skipped.
        /// </summary>
        public override PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, IList<String> reasons)
        {
            IterateInstr instr = (IterateInstr)getExpression();
            PostureAndSweep iniStreamy
                    = Streamability.getStreamability(instr.getInitiallyExp(), contextInfo, reasons);
            if (iniStreamy.getSweep() != Sweep.MOTIONLESS)
            {
                if (reasons != null)
                {
                    reasons.Add("The xsl:param initializer is not motionless");
                }
                return PostureAndSweep.ROAMING_AND_FREE_RANGING;
            }
            PostureAndSweep completionStreamy = Streamability.getStreamability(instr.getOnCompletion(), contextInfo, reasons);
            if (completionStreamy.getSweep() != Sweep.MOTIONLESS)
            {
                if (reasons != null)
                {
                    reasons.Add("The xsl:on-completion expression is not motionless");
                }
                return PostureAndSweep.ROAMING_AND_FREE_RANGING;
            }
            // Both side expressions are motionless, so the result is whatever the for-each rule
            // gives for the select and the body.
            return ForEachAdjunct.getStreamability(instr, contextInfo, reasons);
        }

        public override WatchMaker getWatchMaker(bool forGrouping)
        {
            Expression select = ((IterateInstr)getExpression()).getSelectExpression();
            Expression action = ((IterateInstr)getExpression()).getActionExpression();
            Saxon.Hej.Configuration config = getConfiguration();
            // A grounded select needs no watch, so null is returned and no streaming machinery is
            // built.
            if (Streamability.getPosture(select) == Posture.GROUNDED)
            {
                return null;
            }
            Inversion actionInversion = null;
            // Only a consuming body is inverted; otherwise actionInversion stays null and each
            // IterateAction receives null through setInversion.
            if (Streamability.getSweep(action) == Sweep.CONSUMING)
            {
                actionInversion = Inversion.invertExpression(action, forGrouping);
            }
            Inversion finalActionInversion = actionInversion;
            // The pattern and adjunct are computed once, outside the lambda, and are shared by
            // every watch the factory creates.
            Saxon.Hej.pattern.Pattern selection = StreamingPatternMaker.makeStreamingPattern(select, config, null);
            StreamingAdjunct sa = StreamingAdjunct.makeStreamingAdjunct(config, select);
            return new WatchMaker((watchManager, output, context) => {
                IterateAction iterateAction = new IterateAction(watchManager, getExpression(), output, context);
                iterateAction.setInversion(finalActionInversion);
                

                // A streaming pattern for the select is preferred, with a Trigger firing the
                // action on matching nodes. Without one, the select's adjunct must itself transmit
                // items into the action.
                if (selection != null)
                {
                    return new Trigger(selection, iterateAction, context);
                }
                else if (sa is TransmissionAdjunct)
                {
                    return ((TransmissionAdjunct)sa).makeTransmissionFlow(watchManager, select, iterateAction, context);
                }
                else
                {
                    throw new XPathException("Internal streaming problem: " + sa.GetType().Name + " is not a transmission adjunct");
                }
            });
        }

        public override ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed output, Saxon.Hej.expr.XPathContext context)
        {
            return new IterateAction(watchManager, getExpression(), output, context);
        }
    }
}
