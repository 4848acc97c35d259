using Saxon.Hej.expr;
using Saxon.Hej.pattern;

namespace Saxon.Eej.ee.trans {

    /**
    * A TemplateOptimizer designed to improve performance when we have many templates whose match patterns are of the
    * form pattern[predicateExpression eq stringLiteral]
    */

    public class EqualityPatternOptimizer : PatternOptimizer {

        private static readonly EqualityPatternOptimizer THE_INSTANCE = new EqualityPatternOptimizer();

        public static EqualityPatternOptimizer getInstance() {
            return THE_INSTANCE;
        }

        /// <summary>
        /// Accepts only predicates whose right operand is a string literal and whose singleton
        /// operator is FEQ. Both general (=) and value (eq) comparisons qualify.
        /// </summary>
        public override bool appliesTo(Pattern pattern) {
            if (pattern is PatternWithPredicate) {
                Expression predicate = ((PatternWithPredicate)pattern).getPredicate();
                if (predicate is ComparisonExpression) {
                    if (predicate is GeneralComparison &&
                            ((GeneralComparison)predicate).getRhsExpression() is StringLiteral &&
                            ((GeneralComparison)predicate).getSingletonOperator() == Saxon.Hej.expr.parser.OperatorSymbol.FEQ) {
                        return true;
                    } else if (predicate is ValueComparison &&
                            ((ValueComparison)predicate).getRhsExpression() is StringLiteral &&
                            ((ValueComparison)predicate).getSingletonOperator() == Saxon.Hej.expr.parser.OperatorSymbol.FEQ) {
                        return true;
                    }
                }
            }
            return false;
        }

        public override void process(RuleEE rule, Pattern pattern,
                System.Collections.Generic.IDictionary<Precondition, System.Collections.Generic.IList<RuleEE>> preconditions,
                System.Collections.Generic.IDictionary<Characteristic, Characteristic> characteristics) {

            // Safe to cast, because appliesTo has already accepted this pattern.
            Expression comp = ((PatternWithPredicate)pattern).getPredicate();
            Expression op1 = ((ComparisonExpression)comp).getLhsExpression();

            // Note, it's safe to ignore the second operand because that must be a string literal
            // (with an empty base URI), and there can be no reference to the item being matched
            // inside that operand.

            // No collator set means the codepoint collation.
            Saxon.Hej.lib.StringCollator collation = ((ComparisonExpression)comp).getStringCollator() ?? Saxon.Hej.expr.sort.CodepointCollator.getInstance();
            GeneralComparisonOperand charOp = new GeneralComparisonOperand(collation, op1);
            // Equal operands (same expression and collation) are shared across rules, so the
            // operand is evaluated once per item whatever the number of rules testing it.
            charOp = (GeneralComparisonOperand)allocateCharacteristic(characteristics, charOp);
            // The literal is reduced to a collation key here, at compile time, so matching only
            // compares key hashes against GeneralComparisonOperand.evaluate.
            Saxon.Hej.expr.sort.AtomicMatchKey key = collation.getCollationKey(
                    ((StringLiteral)((ComparisonExpression)comp).getRhsExpression()).getUnicodeString());

            Precondition.StringHashPrecondition sh = new Precondition.StringHashPrecondition(charOp, key, collation);
            addPrecondition(rule, preconditions, sh);

            // The base pattern may carry its own indexable conditions, so it goes back through the
            // general optimizer.
            if (pattern is BasePatternWithPredicate) {
                Pattern @base = ((BasePatternWithPredicate)pattern).getBasePattern();
                GeneralPatternOptimizer.getInstance().process(rule, @base, preconditions, characteristics);
            }
        }

    }

}
