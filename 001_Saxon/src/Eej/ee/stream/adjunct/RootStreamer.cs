/*
 * Computes streamability for a system function call from its first argument. A grounded or roaming
 * posture returns the argument's own posture and sweep. Any other posture becomes climbing, with
 * the argument's sweep kept. No streaming pattern is offered.
 */
using System.Collections.Generic;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.pattern;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Eej.ee.stream.adjunct;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.trans;

namespace Saxon.Eej.ee.stream.adjunct {
    public class RootStreamer : StreamingAdjunct {

        public override Pattern toStreamingPattern(Configuration config) {
            return null;
        }

        public override PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, IList<string> reasons) {
            SystemFunctionCall sfc = (SystemFunctionCall) getExpression();
            PostureAndSweep pas1 = Streamability.getStreamability(sfc.getArg(0), contextInfo, reasons);
            Posture posture = Streamability.getPosture(sfc.getArg(0));
            if (posture == Posture.GROUNDED || posture == Posture.ROAMING) {
                return pas1;
            } else {
                return new PostureAndSweep(Posture.CLIMBING, pas1.getSweep());
            }
        }
    }
}
