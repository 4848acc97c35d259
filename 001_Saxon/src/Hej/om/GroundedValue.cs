namespace Saxon.Hej.om
{
    using System.Collections.Generic;
    using Saxon.Hej.str;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;

    /// <summary>
    /// A sequence whose items are all available in memory, so that it can be read any number of
    /// times, and its length and items can be had directly.
    /// </summary>
    public interface GroundedValue : Sequence
    {
        /// <summary>The item at position n (from zero), or null if n is out of range.</summary>
        Item itemAt(int n);

        int getLength();

        /// <summary>The items from position start (from zero), at most length of them.</summary>
        GroundedValue subsequence(int start, int length);

        /// <summary>The string values of the items, separated by single spaces.</summary>
        UnicodeString getUnicodeStringValue();

        string getStringValue() => getUnicodeStringValue().ToString();

        Item Sequence.head() => itemAt(0);

        GroundedValue Sequence.materialize() => this;

        Sequence Sequence.makeRepeatable() => this;

        /// <summary>
        /// The effective boolean value: false for the empty sequence, true if the first item is a
        /// node, the value's own for a single atomic value, an error (FORG0006) otherwise.
        /// </summary>
        bool effectiveBooleanValue()
        {
            Item first = head();
            if (first == null)
            {
                return false;
            }
            if (first is GNode)
            {
                return true;
            }
            if (getLength() > 1)
            {
                throw new XPathException("Effective boolean value is not defined for a sequence of two or more items starting with "
                    + (first is AtomicValue ? "an atomic value" : "a function item"), "FORG0006");
            }
            return first.effectiveBooleanValue();
        }

        /// <summary>The value in its simplest form: the empty sequence, a single item, or itself.</summary>
        GroundedValue reduce()
        {
            int n = getLength();
            if (n == 0)
            {
                return EmptySequence.INSTANCE;
            }
            return n == 1 ? itemAt(0) : this;
        }

        /// <summary>A short depiction of the value for error messages.</summary>
        string toShortString() => Err.depictSequence(this);

        IEnumerable<Item> asIterable() => new GroundedValueAsIterable(this);

        /// <summary>True if the given node is one of the items, by node identity.</summary>
        bool containsNode(NodeInfo sought)
        {
            foreach (Item item in asIterable())
            {
                if (item is NodeInfo node && node.Equals(sought))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>This sequence followed by the items of the others, in order.</summary>
        GroundedValue concatenate(params GroundedValue[] others)
        {
            List<Item> items = new List<Item>(asIterable());
            foreach (GroundedValue other in others)
            {
                items.AddRange(other.asIterable());
            }
            return SequenceExtent.makeSequenceExtent(items);
        }
    }
}
