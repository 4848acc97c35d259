namespace Saxon.Hej.expr.sort
{
    using System.Collections.Generic;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>
    /// The groups of group-by: each item joins the group of each distinct value of its grouping key
    /// (or, for a composite key, of its whole key), the groups in the order of their first items.
    /// </summary>
    public class GroupByIterator : GroupMatchingIterator
    {
        public GroupByIterator(SequenceIterator population, Expression keyExpression, XPathContext keyContext,
            StringCollator collator, bool composite)
        {
            Dictionary<object, int> index = new Dictionary<object, int>();
            int tz = keyContext.getImplicitTimezone();
            foreach (Item item in readPopulation(population, keyContext))
            {
                List<AtomicValue> values = atomize(keyExpression, keyContext);
                if (composite)
                {
                    List<AtomicMatchKey> parts = values.ConvertAll(v => matchKey(v, collator, tz));
                    addToGroup(index, new CompositeAtomicKey(parts), item, new AtomicArray(values));
                }
                else
                {
                    HashSet<object> seen = new HashSet<object>();
                    foreach (AtomicValue v in values)
                    {
                        object k = matchKey(v, collator, tz);
                        if (seen.Add(k))
                        {
                            addToGroup(index, k, item, v);
                        }
                    }
                }
            }
        }

        private void addToGroup(Dictionary<object, int> index, object key, Item item, AtomicSequence keyValue)
        {
            if (index.TryGetValue(key, out int g))
            {
                groups[g].Add(item);
            }
            else
            {
                index[key] = groups.Count;
                startGroup(item, keyValue);
            }
        }

        /// <summary>The key under which values equal by the rules of grouping (eq, with NaN equal to itself) compare equal.</summary>
        internal static AtomicMatchKey matchKey(AtomicValue v, StringCollator collator, int implicitTimezone) =>
            v.isNaN() ? AtomicSortComparer.COLLATION_KEY_NaN : v.getXPathMatchKey(collator, implicitTimezone, 31);
    }
}
