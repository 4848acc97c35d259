/*
 * Computes streamability for a system function call from its first argument. A climbing argument
 * passes its posture and sweep straight through, and any other posture falls back to the inherited
 * rules. No streaming pattern is offered, because toStreamingPattern returns null.
 */
using System.Collections.Generic;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.pattern;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.type;
using Saxon.Eej.ee.trans;
using Saxon.Hej.om;

namespace Saxon.Eej.ee.stream.adjunct {
    public class ReverseStreamer : StreamingAdjunct {

        public override Pattern toStreamingPattern(Configuration config) {
            return null;
        }

        public override PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, IList<string> reasons) {
            PostureAndSweep pas = Streamability.getStreamability(((SystemFunctionCall) getExpression()).getArg(0), contextInfo, reasons);
            if (pas.getPosture() == Posture.CLIMBING) {
                return pas;
            } else {
                return base.computeStreamability(contextInfo, reasons);
            }
        }
    }
}
