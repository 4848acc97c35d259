using System.Collections.Generic;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.trans;
using Saxon.Hej.expr;
using Saxon.Hej.pattern;
using Saxon.Hej.trans;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.stream.adjunct;

/// <summary>
/// Handler for the context item expression (.)
/// 
/// Streamability semantics of this construct: if the context item cannot be a node, it is GROUNDED and
/// MOTIONLESS; otherwise it has the posture of the context item and is MOTIONLESS.
/// </summary>
///

public class ContextItemExprAdjunct : StreamingAdjunct {


    public override Pattern toStreamingPattern(Hej.Configuration config) {
        return AnchorPattern.getInstance();
    }

    public override PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, IList<string> reasons) {
        // A context item that can never be a node does not touch the stream, so it is grounded
        // whatever the context posture.
        if (!contextInfo.getItemType().getUType().overlaps(UType.XNODE)) {
            return PostureAndSweep.GROUNDED_AND_MOTIONLESS;
        }
        var postureAndSweep = new PostureAndSweep(contextInfo.getContextItemPosture(), Sweep.MOTIONLESS);
        return postureAndSweep;
    }

}
