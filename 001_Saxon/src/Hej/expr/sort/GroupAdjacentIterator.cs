namespace Saxon.Hej.expr.sort
{
    using System.Collections.Generic;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;

    /// <summary>The groups of group-adjacent: runs of consecutive items with equal grouping keys.</summary>
    public class GroupAdjacentIterator : GroupMatchingIterator
    {
        public GroupAdjacentIterator(SequenceIterator population, Expression keyExpression, XPathContext keyContext,
            StringCollator collator, bool composite)
        {
            // Null means no group has been started yet, so the first item always starts one.
            object previous = null;
            // The same implicit timezone is passed to every matchKey call, so all keys of one
            // grouping agree.
            int tz = keyContext.getImplicitTimezone();
            foreach (Item item in readPopulation(population, keyContext))
            {
                List<AtomicValue> values = atomize(keyExpression, keyContext);
                // A non-composite key needs exactly one value; an empty key or a key of two or
                // more values raises XTTE1100.
                if (!composite && values.Count != 1)
                {
                    throw new XPathException("The grouping key for group-adjacent must be a single atomic value, not a sequence of "
                        + values.Count, "XTTE1100");
                }
                // Keys are compared as match keys, not raw values, so the collation decides string
                // equality.
                object key = composite
                    ? new CompositeAtomicKey(values.ConvertAll(v => GroupByIterator.matchKey(v, collator, tz)))
                    : GroupByIterator.matchKey(values[0], collator, tz);
                // Only the previous key is compared, so keys a, a, b, a give three groups.
                if (previous != null && previous.Equals(key))
                {
                    groups[groups.Count - 1].Add(item);
                }
                else
                {
                    // The group records the atomic values themselves, not the match keys derived
                    // from them.
                    startGroup(item, composite ? new AtomicArray(values) : values[0]);
                    previous = key;
                }
            }
        }
    }
}
