using System.Collections.Generic;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.trans;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.stream.adjunct;

/// <summary>
/// A streamer for current-group()
///
/// Streamability semantics of this expression: when the select expression of the controlling
/// xsl:for-each-group is grounded, it has streamability GROUNDED; when it is evaluated repeatedly,
/// it is ROAMING; otherwise it has the streamability of that select expression.
/// </summary>
public class CurrentGroupStreamer : StreamingAdjunct {

    public override PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, IList<string> reasons) {
        CurrentGroupCall call = (CurrentGroupCall)getExpression();
        ForEachGroup fe = call.getControllingInstruction();
        // Without a controlling for-each-group the call cannot be tied to a streamed group, so it
        // is reported as roaming with a reason.
        if (fe == null) {
            if (reasons != null) {
                reasons.Add("The current-group() function has no containing xsl:for-each-group instruction");
            }
            return PostureAndSweep.ROAMING_AND_FREE_RANGING;
        }
        PostureAndSweep ps = Streamability.getStreamability(fe.getSelectExpression(), contextInfo, reasons);
        // Grounded selection means groups are held in memory, so reading the group does not
        // consume the stream.
        if (ps.getPosture() == Posture.GROUNDED) {
            return PostureAndSweep.GROUNDED_AND_MOTIONLESS;
        } else if (call.isInHigherOrderOperand()) {
            if (reasons != null) {
                reasons.Add("The current-group() function is evaluated repeatedly");
            }
            return PostureAndSweep.ROAMING_AND_FREE_RANGING;
        } else {
            return ps;
        }
    }

    public override Hej.pattern.Pattern toStreamingPattern(Hej.Configuration config) {
        return CurrentGroupPattern.getInstance();
    }
}
