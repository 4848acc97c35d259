/*
 * For one item being matched, computes the hash codes of the collation keys of an expression's
 * values; this is the operand handed to the StringHashPrecondition built by the equality pattern
 * optimizer. Instances with the same expression (by isEqual) and the same collator are merged
 * through the optimizer's characteristic dictionary, so rules testing the same operand share one
 * instance.
 */
using Saxon.Hej.expr;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.value;
using Saxon.Hej.z;

namespace Saxon.Eej.ee.trans {

    /**
    * Class representing one operand of a general comparison
    */

    public class GeneralComparisonOperand : Characteristic {

        internal Expression exp;
        internal bool multiValued;
        internal StringCollator collator;

        public GeneralComparisonOperand(StringCollator collator, Expression exp)
        {
            this.collator = collator;
            this.exp = exp;
            // Decided once from static cardinality: an operand that allows many items is iterated,
            // and any other operand is evaluated as a single item.
            this.multiValued = Cardinality.allowsMany(exp.getCardinality());
        }

        public override IntSet evaluate(XPathContext context) {
            if (multiValued) {
                SequenceIterator iterator = exp.iterate(context);
                IntHashSet keys = new IntHashSet();
                SequenceTool.supply(iterator, (item) => keys.add(collator.getCollationKey(item.getUnicodeStringValue()).GetHashCode()));
                return keys;
            } else {
                Item item = exp.evaluateItem(context);
                // An empty operand yields the empty set; for example, a single value 'a' yields a
                // one-element set holding the hash code of its collation key.
                if (item == null) {
                    return IntEmptySet.getInstance();
                }
                return new IntSingletonSet(collator.getCollationKey(item.getUnicodeStringValue()).GetHashCode());
            }
        }

        public override int GetHashCode() {
            return exp.GetHashCode();
        }

        public override bool Equals(object obj) {
            return obj is GeneralComparisonOperand &&
                    exp.isEqual(((GeneralComparisonOperand)obj).exp) &&
                    collator.Equals(((GeneralComparisonOperand)obj).collator);
        }

        public override string ToString() {
            return exp.ToString();
        }
    }

}
