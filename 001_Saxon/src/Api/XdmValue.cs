namespace Saxon.Api
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>
    /// A value in the XDM data model: a sequence of zero or more items, wrapping a grounded value of
    /// the engine. Single items are represented by the subclasses of <see cref="XdmItem"/>.
    /// </summary>
    [Serializable]
    public class XdmValue : IEnumerable<XdmItem>
    {
        internal GroundedValue value;

        internal XdmValue(GroundedValue value)
        {
            this.value = value;
        }

        /// <summary>Make a sequence holding the given items, in order.</summary>
        public XdmValue(IEnumerable<XdmItem> items)
        {
            List<Item> list = new List<Item>();
            foreach (XdmItem item in items)
            {
                list.Add((Item)item.value);
            }
            value = SequenceExtent.makeSequenceExtent(list);
        }

        /// <summary>
        /// Wrap an engine value, choosing the most specific class: null stays null, an empty
        /// sequence gives <see cref="XdmEmptySequence"/>, a single item the matching <see cref="XdmItem"/> subclass.
        /// </summary>
        public static XdmValue Wrap(Sequence value)
        {
            if (value == null)
            {
                return null;
            }
            GroundedValue g = value.materialize();
            switch (g.getLength())
            {
                case 0:
                    return XdmEmptySequence.Instance;
                case 1:
                    return XdmItem.WrapItem(g.head());
                default:
                    return new XdmValue(g);
            }
        }

        /// <summary>The engine value this wraps.</summary>
        public GroundedValue Unwrap() => value;

        public int Count => value.getLength();

        /// <summary>The item at a zero-based position.</summary>
        /// <exception cref="IndexOutOfRangeException">if there is no item at that position</exception>
        public XdmItem ItemAt(int n)
        {
            if (n < 0 || n >= value.getLength())
            {
                throw new IndexOutOfRangeException("Index " + n + " out of range for a sequence of " + value.getLength() + " items");
            }
            return XdmItem.WrapItem(value.itemAt(n));
        }

        /// <summary>The same value in its most specific form: empty sequence, single item, or this sequence.</summary>
        public XdmValue Simplify() => Wrap(value);

        public IEnumerator<XdmItem> GetEnumerator()
        {
            foreach (Item item in value.asIterable())
            {
                yield return XdmItem.WrapItem(item);
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
