using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.expr.sort;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.pattern;
using Saxon.Hej.str;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.trans
{
    /// <summary>
    /// This optimizer recognizes a match expression of the form E[F], where F
    /// is a filter condition of the form contains(., "xxx"), where "xxx" is
    /// a string containing at least one interior space-delimited token, and the default
    /// collation is the codepoint collation.
    /// It registers a precondition comparing the collation key of the trimmed string
    /// with that of the tested operand.
    /// </summary>
    public class ContainsTokenPatternOptimizer : PatternOptimizer {

        private static readonly ContainsTokenPatternOptimizer THE_INSTANCE = new ContainsTokenPatternOptimizer();

        public static ContainsTokenPatternOptimizer getInstance() {
            return THE_INSTANCE;
        }

        public override bool appliesTo(Pattern pattern) {
            if (pattern is PatternWithPredicate) {
                Expression qualifier = ((PatternWithPredicate)pattern).getPredicate();
                if (qualifier.isCallOn(typeof(ContainsToken))) {
                    SystemFunctionCall call = (SystemFunctionCall)qualifier;
                    // The optimization needs a two-argument call with a literal needle and the
                    // codepoint default collation, which is also the collator used in process.
                    if (call.getArity() == 2 && call.getArg(1) is StringLiteral && qualifier.getRetainedStaticContext().getDefaultCollationName().Equals(NamespaceConstant.CODEPOINT_COLLATION_URI)) {
                        // The literal must hold a space-delimited interior token; "a b c"
                        // qualifies, "ab c" does not.
                        if (System.Text.RegularExpressions.Regex.IsMatch(((StringLiteral)call.getArg(1)).stringify(), " [^ ]+ ")) {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public override void process(RuleEE rule, Pattern pattern, IDictionary<Precondition, IList<RuleEE>> preconditions,
                                     IDictionary<Characteristic, Characteristic> characteristics) {
            SystemFunctionCall call = (SystemFunctionCall)((PatternWithPredicate)pattern).getPredicate();
            // Leading and trailing whitespace is trimmed before the key is computed, so " foo bar
            // " gives the key for "foo bar".
            UnicodeString key = Whitespace.trim((((StringLiteral)call.getArg(1)).getUnicodeString()));
            TokenMatchOperand ts = new TokenMatchOperand(call.getArg(0));
            // The operand characteristic is shared with equal characteristics already allocated,
            // so each distinct operand is evaluated once.
            ts = (TokenMatchOperand)allocateCharacteristic(characteristics, ts);
            StringCollator collator = CodepointCollator.getInstance();
            AtomicMatchKey hashcode = collator.getCollationKey(key);
            Precondition.StringHashPrecondition preconditionEE =
                new Precondition.StringHashPrecondition(ts, hashcode, collator);
            addPrecondition(rule, preconditions, preconditionEE);
        }

    }
}
