/*
 * Computes streamability for apply-imports and builds its watch. Streamability is judged as if the
 * instruction had an extra first operand, the context item, absorbed as a single striding node,
 * followed by its own operands. The watch maker reads the current mode from the dynamic context
 * each time a watch is created, and fires an ApplyImportsAction on the anchor node.
 */
using System;
using System.Collections.Generic;
using Saxon.Ejava.util;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.trans;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.s9api;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.trans;
using Saxon.Hej.pattern;
using Saxon.Hej.type;
using Saxon.Hej.type.gnode;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.stream.adjunct {


/**
 * A StreamingAdjunct for an apply-imports instruction with streamability="consuming"
 */

    public class ApplyImportsAdjunct : StreamingAdjunct {

        public override PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, IList<string> reasons) {
            List<Operand> ops = new List<Operand>(10);
            // The synthetic context-item operand takes the instruction's location and is declared
            // as a striding node of any kind, so the general rules treat the context item as
            // consumed by absorption.
            ContextItemExpression select = new ContextItemExpression();
            ExpressionTool.copyLocationInfo(getExpression(), select);
            select.setStaticInfo(new ContextItemStaticInfoEE(AnyXNodeType.getInstance(), false, Posture.STRIDING));
            ops.Add(new Operand(getExpression(), select,
                                new OperandRole(0, OperandUsage.ABSORPTION, SequenceType.SINGLE_NODE)));
            foreach (Operand o in getExpression().operands()) {
                ops.Add(o);
            }
            return Streamability.generalStreamabilityRules(getExpression(), ops, contextInfo, reasons);
        }

        /*@Nullable*/
        public override WatchMaker getWatchMaker(bool forGrouping) {
            return (watchManager, @out, context) => {
                // The mode is taken from the context passed to the watch maker, not fixed when the
                // adjunct is built.
                Component.M mode = context.getCurrentMode();
                ApplyImportsAction asc =
                        new ApplyImportsAction(getExpression(), @out, context);
                asc.setMode(mode);
                asc.setWatchManager(watchManager);
                return new Trigger(AnchorPattern.getInstance(), asc, context);
               
            };
        }


    }
}
