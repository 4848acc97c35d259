/*
 * Characteristic holding the left operand of an integer comparison in a match pattern; equal
 * expressions count as the same characteristic, so rules can share one instance.
 */
using Saxon.Hej.expr;
using Saxon.Hej.value;
using Saxon.Hej.z;

namespace Saxon.Eej.ee.trans {
    /**
    * Class representing one operand of an arithmetic comparison
    */

    public class NumericComparisonOperand : Characteristic {

        internal Expression exp;

        public NumericComparisonOperand(Expression exp)
        {
            this.exp = exp;
        }

        /// <summary>
        /// Evaluates the expression to a single item and casts it to NumericValue.
        /// </summary>
        public override NumericValue evaluate(XPathContext context) {
            return (NumericValue)exp.evaluateItem(context);
        }

        public override int GetHashCode() {
            return exp.GetHashCode();
        }

        public override bool Equals(object obj) {
            return obj is NumericComparisonOperand &&
                    exp.isEqual(((NumericComparisonOperand)obj).exp);
        }

        public override string ToString() {
            return exp.ToString();
        }
    }

}
