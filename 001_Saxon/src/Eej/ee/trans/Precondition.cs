using System;
using Saxon.Hej.expr.sort;
using Saxon.Hej.lib;
using Saxon.Hej.value;
using Saxon.Hej.z;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.ee.trans
{
    /**
 * A Precondition represents a condition that must be tested to see whether a template rule in a pattern-matching
 * mode is applicable to a given item. The precondition represents an expression that uses a characteristic of the
 * item, often because the characteristic can be evaluated faster and discriminates between some rules, avoiding the
 * necessity of a precondition on that rule to evaluate its pattern.
 */

public abstract class Precondition {

    /// <summary>
    /// Memo states for a slot; zero is the default for a fresh int array, so every slot starts out
    /// as not yet evaluated.
    /// </summary>
    public const int PRECONDITION_UNKNOWN = 0;
    public const int PRECONDITION_FALSE = -1;
    public const int PRECONDITION_TRUE = 1;


    /// <summary>
    /// Index into the matcher's precondition state array; it must be below the number of
    /// preconditions in the chain.
    /// </summary>
    internal int slotNumber;


    /**
     * Set the slot number identifying the position of this precondition in the PreconditionMatcher
     *
     * @param slotNumber the allocated slot number for this precondition
     */

    public void setSlotNumber(int slotNumber) {
        this.slotNumber = slotNumber;
    }

    /**
     * Test whether the precondition is satisfied. The evaluation is memoized in the match state.
     *
     * @param matcher the PreconditionMatcher, which holds the context and memoized information
     *                about the evaluation state
     * @return true if the precondition is satisfied, false if it is not satisfied or cannot be evaluated
     *         (for example, if a schema is not available)
     */

    public bool isSatisfied(PreconditionMatcher matcher) {
        int memo = matcher.getPreconditionState(slotNumber);
        if (memo == PRECONDITION_UNKNOWN) {
            // Evaluated only on the first request for an item; later calls read the stored true or
            // false.
            bool result = testPrecondition(matcher);
            matcher.setPreconditionState(slotNumber, result);
            return result;
        } else {
            return memo == PRECONDITION_TRUE;
        }
    }

    protected internal abstract bool testPrecondition(PreconditionMatcher matcher);

    /**
     * Precondition to evaluate predicate F[@att=value] or F[field=value], where field is a parsed complex key
     */

    public class StringHashPrecondition : Precondition {
        private readonly Characteristic characteristic;
        private readonly int hash;
        private readonly StringCollator collator;

        public StringHashPrecondition(Characteristic characteristic, AtomicMatchKey required, StringCollator collator) {
            this.characteristic = characteristic;
            this.collator = collator;
            // Only the hash is kept, so equal hashes of different values pass; the full pattern
            // must still be checked after this test succeeds.
            hash = required.GetHashCode();
        }

        protected internal override bool testPrecondition(PreconditionMatcher matcher) {
            IntSet av = (IntSet)matcher.obtainCharacteristic(characteristic);
            // The characteristic is expected to give an IntSet of the hashes of the item's values.
            return av.contains(hash);
        }

        public override int GetHashCode() {
            return characteristic.GetHashCode() ^ hash;
        }

        public override bool Equals(Object obj)
        {
            if (obj is StringHashPrecondition) {
                StringHashPrecondition other = (StringHashPrecondition)obj;
                // Collators are compared by reference, so equivalent but distinct collator objects
                // produce distinct preconditions.
                return (collator == other.collator && hash == other.hash && characteristic.Equals(other.characteristic));
            }
            return false;
        }

        public override String ToString()
        {
            return "hash(" + characteristic?.ToString() + ")=" + Utils.intToHexString(hash);
        }

    }

    /**
     * Precondition to evaluate predicate F[number=value]
     */

    public class NumericComparisonPrecondition : Precondition {
        private readonly Characteristic characteristic;
        private readonly long required;

        public NumericComparisonPrecondition(Characteristic characteristic, long required) {
            this.characteristic = characteristic;
            this.required = required;
        }

        protected internal override bool testPrecondition(PreconditionMatcher matcher) {
            NumericValue av = (NumericValue)matcher.obtainCharacteristic(characteristic);
            // NaN never satisfies the test, matching the rule that NaN is not equal to any value.
            return !av.isNaN() && av.compareTo(required) == 0;
        }

        public override int GetHashCode() {
            // The cast keeps only the low 32 bits; values that differ only in the high bits share
            // a hash, and Equals tells them apart.
            return characteristic.GetHashCode() ^ (int)required;
        }

        public override bool Equals(Object obj)
        {
            if (obj is NumericComparisonPrecondition) {
                NumericComparisonPrecondition other = (NumericComparisonPrecondition)obj;
                return (required == other.required && characteristic.Equals(other.characteristic));
            }
            return false;
        }

        public override String ToString()
        {
            return "hash(" + characteristic?.ToString() + ")=" + Utils.longToHexString(required);
        }

    }

    /**
     * Precondition for a boolean results
     */

    public class BooleanPrecondition : Precondition {
        private readonly Characteristic characteristic;


        public BooleanPrecondition(Characteristic characteristic) {
            this.characteristic = characteristic;
        }

        protected internal override bool testPrecondition(PreconditionMatcher matcher) {
            BooleanValue bv = (BooleanValue)matcher.obtainCharacteristic(characteristic);
            return bv.getBooleanValue();
        }

        public override int GetHashCode() {
            return characteristic.GetHashCode() ^ 0x1e28;
        }

        public override bool Equals(Object obj)
        {
            if (obj is BooleanPrecondition) {
                BooleanPrecondition other = (BooleanPrecondition)obj;
                return characteristic.Equals(other.characteristic);
            }
            return false;
        }

        public override String ToString()
        {
            return characteristic.ToString();
        }

    }

}
}
