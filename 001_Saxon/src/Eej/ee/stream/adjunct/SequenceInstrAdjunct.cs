/*
 * Passes every streaming decision for a sequence instruction to its base expression. The streaming
 * pattern, the posture and sweep, and the watch maker all come from that expression or from an
 * adjunct made for it, so the instruction adds nothing of its own. A fresh adjunct is created on
 * each pattern or watch-maker request.
 */
using System.Collections.Generic;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.pattern;
using Saxon.Hej.trans;
using Saxon.Hej.om;
using Saxon.Hej.expr.sort;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.trans;

namespace Saxon.Eej.ee.stream.adjunct {
    public class SequenceInstrAdjunct : StreamingAdjunct {

        public override Pattern toStreamingPattern(Configuration config) {
            Expression baseExp = ((SequenceInstr) getExpression()).getBaseExpression();
            return StreamingAdjunct.makeStreamingAdjunct(config, baseExp).toStreamingPattern(config);
        }

        public override PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, IList<string> reasons) {
            return Streamability.getStreamability(((SequenceInstr) getExpression()).getBaseExpression(), contextInfo, reasons);
        }

        public override WatchMaker getWatchMaker(bool forGrouping) {
            Expression baseExp = ((SequenceInstr)getExpression()).getBaseExpression();
            StreamingAdjunct adjunct = StreamingAdjunct.makeStreamingAdjunct(getConfiguration(), baseExp);
            return adjunct.getWatchMaker(forGrouping);
        }
    }
}
