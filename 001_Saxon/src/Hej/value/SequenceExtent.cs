namespace Saxon.Hej.value
{
    using System.Collections.Generic;
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.trans;
    using Saxon.Hej.tree.iter;

    /// <summary>A sequence of items held in memory.</summary>
    public abstract class SequenceExtent : GroundedValue
    {
        /// <summary>
        /// The items of the list as a grounded value in its simplest form: the empty sequence, the
        /// item itself, or an extent over the list (which is not copied).
        /// </summary>
        public static GroundedValue makeSequenceExtent<T>(IList<T> input) where T : Item
        {
            // Callers may get EmptySequence or a bare Item rather than an extent.
            switch (input.Count)
            {
                case 0:
                    return EmptySequence.INSTANCE;
                case 1:
                    return input[0];
                default:
                    // The list is wrapped, not copied, so the caller must not change it
                    // afterwards.
                    return new Of<T>(input);
            }
        }

        /// <summary>An extent holding the remaining items of the iterator, which is read to its end.</summary>
        public static SequenceExtent from(SequenceIterator iter)
        {
            // Reads the iterator to its end. The result is always an Of, even for zero or one
            // items, unlike makeSequenceExtent.
            List<Item> list = new List<Item>();
            Item item;
            while ((item = iter.next()) != null)
            {
                list.Add(item);
            }
            return new Of<Item>(list);
        }

        public abstract Item itemAt(int n);

        public abstract int getLength();

        public abstract SequenceIterator iterate();

        public virtual Item head() => itemAt(0);

        public virtual GroundedValue subsequence(int start, int length)
        {
            // Same clipping as IntegerRange. For example, start -1 with length 3 over 5 items
            // gives items 0 and 1.
            if (start < 0)
            {
                length += start;
                start = 0;
            }
            int size = getLength();
            if (length > size - start)
            {
                length = size - start;
            }
            if (length <= 0)
            {
                return EmptySequence.INSTANCE;
            }
            // Copied into a new list, so the result does not depend on this extent. One item comes
            // back as the item itself.
            List<Item> list = new List<Item>(length);
            for (int i = start; i < start + length; i++)
            {
                list.Add(itemAt(i));
            }
            return makeSequenceExtent(list);
        }

        public virtual UnicodeString getUnicodeStringValue() => SequenceTool.getStringValue(this);

        public virtual string getStringValue() => getUnicodeStringValue().ToString();

        public virtual bool effectiveBooleanValue()
        {
            Item first = head();
            if (first == null)
            {
                return false;
            }
            // A node first makes the value true whatever follows, so the length check comes after
            // it.
            if (first is GNode)
            {
                return true;
            }
            // Two or more items not starting with a node have no effective boolean value and raise
            // FORG0006.
            if (getLength() > 1)
            {
                throw new XPathException("Effective boolean value is not defined for a sequence of two or more items starting with "
                    + (first is AtomicValue ? "an atomic value" : "a function item"), "FORG0006");
            }
            return first.effectiveBooleanValue();
        }

        /// <summary>
        /// Gives the simplest form: EmptySequence, the single item, or this extent.
        /// </summary>
        public virtual GroundedValue reduce()
        {
            int n = getLength();
            if (n == 0)
            {
                return EmptySequence.INSTANCE;
            }
            return n == 1 ? itemAt(0) : this;
        }

        public virtual GroundedValue materialize() => this;

        public virtual Sequence makeRepeatable() => this;

        public virtual string toShortString() => Err.depictSequence(this);

        public virtual IEnumerable<Item> asIterable() => new GroundedValueAsIterable(this);

        public override string ToString() => "(" + string.Join(", ", asIterable()) + ")";

        /// <summary>An extent over a list of items, which must not change afterwards.</summary>
        public sealed class Of<T> : SequenceExtent where T : Item
        {
            private readonly IList<T> value;

            /// <summary>
            /// Keeps the list reference without copying it.
            /// </summary>
            public Of(IList<T> list)
            {
                value = list;
            }

            public override Item itemAt(int n) => n >= 0 && n < value.Count ? value[n] : null;

            public override int getLength() => value.Count;

            public override SequenceIterator iterate() => new ListIterator.Of<T>(value);
        }
    }
}
