/*
 * Turns a template pattern whose predicate is a CompareToIntegerConstant into a numeric
 * precondition on the rule, then hands any base pattern back to the general optimizer. process
 * relies on appliesTo having returned true, since it casts the pattern and the predicate without
 * checking.
 */
using Saxon.Hej.expr;
using Saxon.Hej.pattern;

namespace Saxon.Eej.ee.trans {
    /**
     * A TemplateOptimizer that optimizes a Template where the match pattern is of the form
     * x[someexpr eq someInteger]
     */
    public class IntEqualityPatternOptimizer : PatternOptimizer {

        private static readonly IntEqualityPatternOptimizer THE_INSTANCE = new IntEqualityPatternOptimizer();

        public static IntEqualityPatternOptimizer getInstance() {
            return THE_INSTANCE;
        }

        public override bool appliesTo(Pattern pattern) {
            return pattern is PatternWithPredicate &&
                    ((PatternWithPredicate)pattern).getPredicate() is CompareToIntegerConstant;
        }

        public override void process(RuleEE rule, Pattern pattern, System.Collections.Generic.IDictionary<Precondition, System.Collections.Generic.IList<RuleEE>> preconditions,
                                     System.Collections.Generic.IDictionary<Characteristic, Characteristic> characteristics) {
            Expression comp = ((PatternWithPredicate)pattern).getPredicate();

            Expression op1 = ((CompareToIntegerConstant)comp).getLhsExpression();

            NumericComparisonOperand charOp = new NumericComparisonOperand(op1);
            // allocateCharacteristic swaps in an equal operand already held in the dictionary, so
            // rules testing the same expression share one characteristic.
            charOp = (NumericComparisonOperand)allocateCharacteristic(characteristics, charOp);

            long value = ((CompareToIntegerConstant)comp).getComparand();

            Precondition.NumericComparisonPrecondition nc = new Precondition.NumericComparisonPrecondition(charOp, value);
            addPrecondition(rule, preconditions, nc);

            // For x[someexpr eq 5], the precondition pairs the someexpr operand with 5. x is then
            // processed on its own and may add further preconditions.
            if (pattern is BasePatternWithPredicate) {
                Pattern @base = ((BasePatternWithPredicate)pattern).getBasePattern();
                GeneralPatternOptimizer.getInstance().process(rule, @base, preconditions, characteristics);
            }
        }
    }

}
