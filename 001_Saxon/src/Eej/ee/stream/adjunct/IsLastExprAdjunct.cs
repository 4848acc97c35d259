/*
 * Makes a call to last() streamable only when the context item is grounded. With a striding,
 * crawling or roaming context posture it reports roaming and free-ranging, adding a reason when a
 * list is supplied; otherwise it is grounded and motionless. No streaming pattern can be built for
 * it.
 */
using System.Collections.Generic;
using Saxon.Eej.ee.trans;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.pattern;

namespace Saxon.Eej.ee.stream.adjunct
{
    public class IsLastExprAdjunct : StreamingAdjunct
    {

        public override Pattern toStreamingPattern(Configuration config)
        {
            return null; // cannot be done
        }

        public override PostureAndSweep computeStreamability(
            ContextItemStaticInfoEE contextInfo, IList<string> reasons)
        {
            Posture contextPosture = contextInfo.getContextItemPosture();
            if (contextPosture == Posture.STRIDING ||
                contextPosture == Posture.CRAWLING ||
                contextPosture == Posture.ROAMING)
            {
                if (reasons != null)
                {
                    reasons.Add("Call to last() is not streamable when processing streamed nodes");
                }
                return PostureAndSweep.ROAMING_AND_FREE_RANGING;
            }
            return PostureAndSweep.GROUNDED_AND_MOTIONLESS;
        }
    }

}
