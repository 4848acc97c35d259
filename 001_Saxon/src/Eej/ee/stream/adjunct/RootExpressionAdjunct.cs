/*
 * Handles streaming analysis of the wrapped expression, whose pattern form matches any document
 * node. Its streamability depends only on the context item, and asking for a watch maker raises
 * SXST0060, so no watch is ever built for it.
 */
using System;
using System.Collections.Generic;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.pattern;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.type.gnode;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.trans;

namespace Saxon.Eej.ee.stream.adjunct {
   
    public class RootExpressionAdjunct : StreamingAdjunct {

        /**
         * Return itself if possible as a streaming pattern
         *
         * @return the expression translated to a streaming pattern
         */
        public override Pattern toStreamingPattern(Configuration config) {
            return new ItemTypePattern(NodeKindType.DOCUMENT);
        }

        public override PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, IList<string> reasons) {
            Posture externalPosture = contextInfo.getContextItemPosture();
            // A grounded context gives a grounded, motionless result, whatever the context's item
            // type.
            if (externalPosture == Posture.GROUNDED) {
                return PostureAndSweep.GROUNDED_AND_MOTIONLESS;
            }
            // Equals means only a context typed exactly as document qualifies. A union such as
            // document-or-element falls through to the climbing case.
            if (contextInfo.getItemType().getUType().Equals(UType.DOCUMENT)) {
                return new PostureAndSweep(externalPosture, Sweep.MOTIONLESS);
            }
            // reasons may be null when the caller wants only the result.
            if(reasons != null) {
                reasons.Add("Expression " + getExpression().toShortString() + " is free-ranging");
            }
            return PostureAndSweep.CLIMBING_AND_MOTIONLESS;
        }

        public override WatchMaker getWatchMaker(bool forGrouping) {
            throw new XPathException("Streaming is not supported for expression " + getExpression().toShortString())
                    .withErrorCode("SXST0060")
                    .withLocation(getExpression().getLocation());
        }
    }
}
