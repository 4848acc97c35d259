using Saxon.Hej.expr;
using Saxon.Hej.expr.sort;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.value;
using Saxon.Hej.z;

namespace Saxon.Eej.ee.trans
{
    /// <summary>
    /// Equality and hashing rely only on the operand expression, so equal expressions count as the
    /// same characteristic.
    /// </summary>
    public class TokenMatchOperand : Characteristic
    {

        internal Expression exp;

        public TokenMatchOperand(Expression exp)
        {
            this.exp = exp;
        }

        /**
         * Evaluate the set of tokens to be matched
         * @param context the XPath evaluation context
         * @return a set of identifiers, corresponding to the set of distinct tokens in the evaluated sequence after
         * whitespace normalization and case folding.
         */

        public override IntSet evaluate(XPathContext context)
        {
            SequenceIterator iter = exp.iterate(context);
            IntHashSet keys = new IntHashSet();
            // Tokens are keyed by the hash of their codepoint collation key. Two distinct tokens
            // with the same hash fall together in the set.
            StringCollator collator = CodepointCollator.getInstance();
            SequenceTool.supply(iter, item => {
                Whitespace.Tokenizer tokenizer = new Whitespace.Tokenizer(item.getUnicodeStringValue());
                StringValue tok;
                // The tokenizer splits on whitespace, so an empty or all-whitespace item adds no
                // keys.
                while ((tok= (StringValue)tokenizer.next()) != null) {
                    keys.add(collator.getCollationKey(tok.getUnicodeStringValue()).GetHashCode());
                }
            });
            return keys;
        }

        public override int GetHashCode() {
            return exp.GetHashCode();
        }

        public override bool Equals(object obj) {
            return obj is TokenMatchOperand && exp.isEqual(((TokenMatchOperand)obj).exp);
        }

        public override string ToString() {
            return exp.ToString();
        }
    }
}
