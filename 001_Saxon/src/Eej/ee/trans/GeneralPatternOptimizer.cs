/*
 * Dispatches a template pattern to the first specialized optimizer that accepts it, in the fixed
 * order registered in the static constructor: string equality, contains-token, integer equality,
 * then ancestor.
 */
using Saxon.Hej.pattern;

namespace Saxon.Eej.ee.trans {
    /**
    * A PatternOptimizer allows a Pattern (for a template rule) to be decomposed into a set
    * of preconditions that can be evaluated efficiently.
    */

    public class GeneralPatternOptimizer : PatternOptimizer {

        private static readonly System.Collections.Generic.IList<PatternOptimizer> patternOptimizers;
        private static readonly GeneralPatternOptimizer THE_INSTANCE = new GeneralPatternOptimizer();

        static GeneralPatternOptimizer() {
            patternOptimizers = new System.Collections.Generic.List<PatternOptimizer>();
            patternOptimizers.Add(EqualityPatternOptimizer.getInstance());
            patternOptimizers.Add(ContainsTokenPatternOptimizer.getInstance());
            patternOptimizers.Add(IntEqualityPatternOptimizer.getInstance());
            patternOptimizers.Add(AncestorPatternOptimizer.getInstance());
        }

        public static GeneralPatternOptimizer getInstance() {
            return THE_INSTANCE;
        }

        /// <summary>
        /// Accepts every pattern; a pattern that no specialized optimizer accepts simply adds no
        /// preconditions.
        /// </summary>
        public override bool appliesTo(Pattern pattern) {
            return true;
        }

        public override void process(RuleEE rule, Pattern pattern, System.Collections.Generic.IDictionary<Precondition, System.Collections.Generic.IList<RuleEE>> preconditions,
                System.Collections.Generic.IDictionary<Characteristic, Characteristic> characteristics) {

            foreach (var optimizer in patternOptimizers) {
                if (optimizer.appliesTo(pattern)) {
                    // Only the first accepting optimizer runs. The equality optimizers call back
                    // into this instance with the base pattern, so x[a eq 'v'] contributes its
                    // predicate's precondition and then whatever x yields.
                    optimizer.process(rule, pattern, preconditions, characteristics);
                    return;
                }
            }
        }
    }

}
