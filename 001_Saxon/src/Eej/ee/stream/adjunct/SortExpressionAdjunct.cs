using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.expr.sort;
using Saxon.Hej.pattern;
using Saxon.Hej.trans;
using Saxon.Eej.ee.trans;

namespace Saxon.Eej.ee.stream.adjunct {
    /**
 * Surrogate for a sort expression, typically in streamed mode
 */

    public class SortExpressionAdjunct : StreamingAdjunct {

        /**
         * Determine whether the SortExpression, which has been devolved to a StreamingAdjunct,
         * can be processed using streaming.
         *
         * @param reasons a list to be populated with reasons if the sort expression is not streamable
         * @return the posture and sweep of this SortExpression
         */

        public override PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, IList<string> reasons) {
            SortExpression se = (SortExpression) getExpression();
            // A throwaway list is used so reasons from the input check are not reported; only the
            // short message below is added. The reasons list must not be null here.
            if (Streamability.getStreamability(se.getBaseExpression(), contextInfo, new List<string>()).getPosture() != Posture.GROUNDED) {
                reasons.Add("A sort expression is not streamable unless the input sequence is grounded");
                return PostureAndSweep.ROAMING_AND_FREE_RANGING;
            }
            // The operands combined are the input sequence plus every operand of every sort key.
            IList<Operand> o2 = new List<Operand>();
            o2.Add(se.getBaseOperand());
            SortKeyDefinitionList skd = se.getSortKeyDefinitionList();
            foreach (SortKeyDefinition sKey in skd) {
                foreach (Operand o3 in sKey.operands()) {
                    o2.Add(o3);
                }
            }
            PostureAndSweep result = Streamability.generalStreamabilityRules(getExpression(), o2, contextInfo, reasons);
            // With a consuming result, the sort keys are marked grounded and
            // motionless because they are evaluated on the already grounded input, so later checks
            // do not treat them as streaming.
            if (result.getSweep() == Sweep.CONSUMING) {
                // we deem the components of the sort key definition to be motionless
                Streamability.setPostureAndSweep(skd, PostureAndSweep.GROUNDED_AND_MOTIONLESS);
                foreach (SortKeyDefinition sKey in skd) {
                    Streamability.setPostureAndSweep(sKey, PostureAndSweep.GROUNDED_AND_MOTIONLESS);
                }
            }
            return result;
        }
    }
}
