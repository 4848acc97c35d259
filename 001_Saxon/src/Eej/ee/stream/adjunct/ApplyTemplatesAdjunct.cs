/*
 * Decides whether an apply-templates instruction can be streamed and builds the watch or item feed
 * that evaluates it. computeStreamability rejects sorting, an explicitly targeted mode not
 * declared streamable, and climbing or crawling select postures, recording a reason and returning
 * roaming and free-ranging. A grounded select goes straight to the general rules. getWatchMaker
 * either triggers an ApplyTemplatesAction on a pattern made from the select expression or routes
 * the select through a transmission adjunct's flow. makeItemFeed hands over to the default feed of
 * the first consuming operand when the select itself is not consuming.
 */
using System;
using System.Collections.Generic;
using Saxon.Ejava.util;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.s9api;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.trans;
using Saxon.Hej.expr;
using Saxon.Hej.expr.sort;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.trans;

namespace Saxon.Eej.ee.stream.adjunct {


/**
 * A StreamingAdjunct for an apply-templates instruction with streamability="consuming"
 */

    public class ApplyTemplatesAdjunct : StreamingAdjunct, FeedMaker {

        /**
         * Set the expression to which this adjunct belongs
         *
         * @param expression the expression to which the adjunct belongs
         */
        public override void setExpression(Expression expression) {
            base.setExpression(expression);
        }

        public override PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, IList<string> reasons) {
            // A local list is substituted so the checks below can add reasons without null tests;
            // those reasons are not seen by the caller.
            if (reasons == null) {
                reasons = new List<string>();
            }
            ApplyTemplates applyTemplates = (ApplyTemplates)getExpression();
            PostureAndSweep select = Streamability.getStreamability(
                    applyTemplates.getSelectExpression(), contextInfo, reasons);
            // A grounded select reads nothing from the stream, so it skips every restriction
            // below; because the sort check comes later, sorting a grounded selection is still
            // passed to the general rules.
            if (select.getPosture() == Posture.GROUNDED) {
                return Streamability.generalStreamabilityRules(
                        applyTemplates, applyTemplates.operands(), contextInfo, reasons);
            }
            if (applyTemplates.getSelectExpression() is SortExpression) {
                reasons.Add("Cannot use sorting in a streamable template");
                return PostureAndSweep.ROAMING_AND_FREE_RANGING;
            }
            Mode mode = applyTemplates.getMode();
            // The check is skipped when the current mode is used or the mode is null; a rejected
            // mode with no name is reported as "(unnamed)".
            if (!applyTemplates.usesCurrentMode()
                    && mode != null && !mode.isDeclaredStreamable()) {
                StructuredQName nam = mode.getModeName();
                String name = nam == null ? "(unnamed)" : nam.getDisplayName();
                reasons.Add("Cannot use non-streamable mode " + name + " in a streamable template");
                return PostureAndSweep.ROAMING_AND_FREE_RANGING;
            }
            if (select.getPosture() == Posture.CLIMBING) {
                reasons.Add("In a streaming apply-templates instruction, the select expression" +
                        " must not have climbing posture (for example, it cannot select ancestors)");
                return PostureAndSweep.ROAMING_AND_FREE_RANGING;
            }
            if (select.getPosture() == Posture.CRAWLING) {
                reasons.Add("In a streaming apply-templates instruction, the select expression" +
                        " must not have crawling posture (for example, it cannot select descendants)");
                return PostureAndSweep.ROAMING_AND_FREE_RANGING;
            }
            return Streamability.generalStreamabilityRules(
                    applyTemplates, applyTemplates.operands(), contextInfo, reasons);
        }

        /*@Nullable*/
        public override WatchMaker getWatchMaker(bool forGrouping) {
            ApplyTemplates instruction = (ApplyTemplates)getExpression();
            Expression select = instruction.getSelectExpression();
            // With a grounded select the instruction reads no streamed nodes, so no watch is made.
            if (Streamability.getPosture(select) == Posture.GROUNDED) {
                return null;
            }
            Pattern selection = StreamingPatternMaker.makeStreamingPattern(select, getConfiguration(), null);
            StreamingAdjunct sa = StreamingAdjunct.makeStreamingAdjunct(getConfiguration(), select);
            // The pattern takes precedence; the transmission adjunct is used only when no pattern
            // could be made from the select.
            if (selection != null || sa is TransmissionAdjunct) {
                return (watchManager, @out, context) => {
                    // The target mode is resolved from the dynamic context each time a watch is
                    // created.
                    Component.M mode = instruction.getTargetMode(context);
                    ApplyTemplatesAction asc =
                            new ApplyTemplatesAction(getExpression(), @out, context);
                    asc.setMode(mode);
                    asc.setWatchManager(watchManager);
                    if (selection != null) {
                        return new Trigger(selection, asc, context);
                    } else {
                        TransmissionAdjunct ta = (TransmissionAdjunct)sa;
                        return ta.makeTransmissionFlow(watchManager, select, asc, context);
                    }
                  
                };
            } else {
                return null; // not expected, as the construct is only streamable if one of these cases holds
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

        public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context) {
            // When the select is not consuming, the first operand whose sweep is consuming
            // supplies the feed, chosen by its position i in operands(). If no operand is
            // consuming, or the select itself is consuming, an ApplyTemplatesFeed is returned.
            if (Streamability.getSweep(((ApplyTemplates)getExpression()).getSelectExpression()) != Sweep.CONSUMING) {
                int i = 0;
                foreach (Operand o in getExpression().operands()) {
                    if (Streamability.getSweep(o.getChildExpression()) == Sweep.CONSUMING) {
                        return getDefaultFeedMaker(i).makeItemFeed(watchManager, @out, context);
                    }
                    i++;
                }
            }
            return new ApplyTemplatesFeed((ApplyTemplates)getExpression(), @out, context);
        }
    }
}
