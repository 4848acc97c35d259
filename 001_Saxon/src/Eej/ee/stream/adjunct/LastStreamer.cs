/*
 * Gives the streamability of a call on last(). It is grounded and motionless unless the context
 * item is a streamed node with striding, crawling or roaming posture, in which case it is roaming
 * and free-ranging.
 */
using System;
using System.Collections.Generic;
using Saxon.Hej.expr;


using Saxon.Hej.pattern;
using Saxon.Eej.ee.trans;

namespace Saxon.Eej.ee.stream.adjunct
{
    ///
    /// Streaming adjunct for the last() function
    ///
 public class LastStreamer : StreamingAdjunct
    {

        /// <summary>
        /// No streaming pattern is offered for last().
        /// </summary>
        public override Pattern toStreamingPattern(Saxon.Hej.Configuration config)
        {
            return null;
        }

        public override PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, IList<String> reasons)
        {
            Posture p = contextInfo.getContextItemPosture();
            // Any other posture, including grounded, yields grounded and motionless.
            if (p == Posture.STRIDING || p == Posture.CRAWLING || p == Posture.ROAMING) {
                if (reasons != null) {
                    reasons.Add("Call to last() is not streamable when processing streamed nodes");
                }
                return PostureAndSweep.ROAMING_AND_FREE_RANGING;
            } else {
                return PostureAndSweep.GROUNDED_AND_MOTIONLESS;
            }
        }
    }
}
