/*
 * Handles xsl:next-match inside streamable templates. computeStreamability adds an implicit
 * context-node operand before running the general rules. getWatchMaker builds a trigger on the
 * anchor that runs a NextMatchAction.
 */
using System.Collections.Generic;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.trans;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.pattern;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.type.gnode;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.stream.adjunct
{
    /**
     * Adjunct to handle xsl:next-match in streamable templates.
     */
    public class NextMatchAdjunct : StreamingAdjunct
    {
        /// <summary>
        /// A synthetic context-item operand is placed ahead of the real operands. It is striding,
        /// of any node type, and used by absorption. Because of it, the general rules treat
        /// next-match as consuming the whole context node, as template matching needs.
        /// </summary>
        public override PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, IList<string> reasons) {
            var children = new List<Operand>(10);
            var child = new ContextItemExpression();
            ExpressionTool.copyLocationInfo(getExpression(), child);
            child.setStaticInfo(new ContextItemStaticInfoEE(AnyXNodeType.getInstance(), false, Posture.STRIDING));
            children.Add(new Operand(getExpression(), child,
                new OperandRole(0, OperandUsage.ABSORPTION, SequenceType.SINGLE_NODE)));
            foreach (var operand in getExpression().operands()) {
                children.Add(operand);
            }

            return Streamability.generalStreamabilityRules(getExpression(), children, contextInfo, reasons);
        }


        public override WatchMaker getWatchMaker(bool forGrouping) {
            // The current mode is read when the watch is created and bound into the action, so the
            // next match is searched in that mode. The watch manager is also passed on.
            WatchMaker maker = (watchManager, @out, context) => {
                var boundMode = context.getCurrentMode();
                var action = new NextMatchAction(getExpression(), @out, context);
                action.setMode(boundMode);
                action.setWatchManager(watchManager);
                return new Trigger(AnchorPattern.getInstance(), action, context);
            };
            return maker;
        }
    }
}
