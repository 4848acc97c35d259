using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.pattern;
using System.Collections.Generic;

namespace Saxon.Eej.ee.stream {
    /// <summary>
    /// Utility module to construct and invert patterns for streaming purposes. In particular it supports
    /// the construction of streaming patterns to identify the anchor node against which streamable accumulator
    /// rules will be matched.
    /// </summary>
    public class StreamingPatternMaker {
        /// <summary>
        /// Returns the streaming pattern for the expression, or null when it cannot be expressed as
        /// a streamed selection.
        /// </summary>
        public static Pattern makeStreamingPattern(Expression expression, Configuration config, IList<string> reasonForFailure) {
            Pattern pattern = Streamability.toStreamingPattern(expression, config);
            if (pattern == null) {
                // Adds a reason only when the list is present and still empty, so a more specific
                // reason recorded earlier is kept and only the first cause is reported.
                if (reasonForFailure != null && reasonForFailure.Count == 0) {
                    reasonForFailure.Add("Cannot convert the " + expression.getExpressionName() + " expression to a streamed selection");
                }
                return null;
            } else {
                return pattern;
            }
        }
    }
}
