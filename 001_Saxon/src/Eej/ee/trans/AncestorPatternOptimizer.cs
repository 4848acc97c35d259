using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.trans
{
    /// <summary>
    /// This optimizer recognizes an ancestor-qualified pattern (of the form P/Q or P//Q) and
    /// registers a precondition testing whether the parent, or some ancestor, of a node matches
    /// the upper pattern. The base pattern is then handed to the general optimizer.
    /// </summary>
    public class AncestorPatternOptimizer : PatternOptimizer {

        private static readonly AncestorPatternOptimizer THE_INSTANCE = new AncestorPatternOptimizer();

        public static AncestorPatternOptimizer getInstance() {
            return THE_INSTANCE;
        }

        /// <summary>
        /// Splits P/Q or P//Q into a precondition on P and ordinary processing of Q.
        /// </summary>
        public override bool appliesTo(Pattern pattern) {
            return pattern is AncestorQualifiedPattern;
        }

        public override void process(RuleEE rule, Pattern pattern, IDictionary<Precondition, IList<RuleEE>> preconditions,
                                     IDictionary<Characteristic, Characteristic> characteristics) {
            AncestorQualifiedPattern aq = (AncestorQualifiedPattern)pattern;
            Pattern upper = aq.getUpperPattern();
            bool isParent = aq.getUpwardsAxis() == AxisInfo.PARENT;
            AncestorCharacteristic ac = new AncestorCharacteristic(upper, isParent);

            // allocateCharacteristic may hand back an equal instance already registered, so that
            // rules testing the same ancestor can share one evaluation.
            Precondition.BooleanPrecondition preconditionEE = new Precondition.BooleanPrecondition((AncestorCharacteristic)allocateCharacteristic(characteristics, ac));
            addPrecondition(rule, preconditions, preconditionEE);

            Pattern lower = aq.getBasePattern();
            // The base pattern goes on to the general optimizer, which may add further
            // preconditions for the same rule.
            GeneralPatternOptimizer.getInstance().process(rule, lower, preconditions, characteristics);
        }
    }
}
