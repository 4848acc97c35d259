namespace Saxon.Hej.expr.sort
{
    using System.Collections.Generic;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>
    /// The base of the iterators over the groups of xsl:for-each-group: the groups (and their keys)
    /// are formed when the iterator is made, and next() then delivers the first item of each in turn.
    /// </summary>
    public abstract class GroupMatchingIterator : GroupIterator, LastPositionFinder
    {
        protected readonly List<List<Item>> groups = new List<List<Item>>();
        protected readonly List<AtomicSequence> keys = new List<AtomicSequence>();
        protected int position = -1;

        public Item next()
        {
            if (position + 1 >= groups.Count)
            {
                position = groups.Count;
                return null;
            }
            return groups[++position][0];
        }

        public AtomicSequence getCurrentGroupingKey() => position < keys.Count ? keys[position] : null;

        public GroundedValue currentGroup() => SequenceExtent.makeSequenceExtent(groups[position]);

        public bool supportsGetLength() => true;

        public int getLength() => groups.Count;

        /// <summary>Start a new group with the given first item and key.</summary>
        protected void startGroup(Item item, AtomicSequence key)
        {
            groups.Add(new List<Item> { item });
            if (key != null)
            {
                keys.Add(key);
            }
        }

        /// <summary>The atomized value of the grouping key for the current item.</summary>
        protected static List<AtomicValue> atomize(Expression keyExpression, XPathContext context)
        {
            List<AtomicValue> values = new List<AtomicValue>();
            SequenceIterator iter = keyExpression.iterate(context);
            for (Item item; (item = iter.next()) != null;)
            {
                values.AddRange(item.atomize());
            }
            return values;
        }

        /// <summary>The items of a population, read with the focus tracking them so that expressions can use position() and last().</summary>
        protected static IEnumerable<Item> readPopulation(SequenceIterator population, XPathContext context)
        {
            FocusIterator focus = context.trackFocus(population);
            for (Item item; (item = focus.next()) != null;)
            {
                yield return item;
            }
        }
    }
}
