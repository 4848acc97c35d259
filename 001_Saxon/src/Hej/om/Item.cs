namespace Saxon.Hej.om
{
    using Saxon.Hej.str;
    using Saxon.Hej.trans;
    using Saxon.Hej.tree.iter;
    using Saxon.Hej.value;

    /// <summary>
    /// An item: a node, an atomic value or a function item. An item is a sequence of length one.
    /// </summary>
    public interface Item : GroundedValue
    {
        Genre getGenre();

        /// <summary>The typed value of the item as a sequence of atomic values.</summary>
        AtomicSequence atomize();

        /// <summary>True if the item is a node of a streamed document.</summary>
        bool isStreamed() => false;

        /// <summary>The label attached to the item (a map telling where it sits in its container), or null if it has none.</summary>
        Saxon.Hej.ma.map.MapItem getLabel() => null;

        Item Sequence.head() => this;

        Item GroundedValue.itemAt(int n) => n == 0 ? this : null;

        int GroundedValue.getLength() => 1;

        GroundedValue GroundedValue.subsequence(int start, int length) =>
            start <= 0 && start + length > 0 ? this : EmptySequence.INSTANCE;

        SequenceIterator Sequence.iterate() => SingletonIterator.makeIterator(this);

        GroundedValue GroundedValue.reduce() => this;

        /// <summary>True for a node; a function item has no effective boolean value.</summary>
        bool GroundedValue.effectiveBooleanValue()
        {
            if (this is GNode)
            {
                return true;
            }
            throw new XPathException("Effective boolean value is not defined for a " + getGenre().ToString().ToLowerInvariant() + " item", "FORG0006");
        }
    }
}
