namespace Saxon.Hej.functions
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.sort;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;

    /// <summary>fn:distinct-values($values, $collation?): the first of each group of equal values, NaN counting as equal to NaN.</summary>
    public class DistinctValues : CollatingFunctionFixed
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            // The collation comes from the second argument; strings equal under it count as
            // duplicates.
            StringCollator collator = collatorArgument(arguments, 1, context);
            // The implicit timezone lets values with and without a timezone be compared, for
            // example two xs:dateTime values.
            int timezone = context.getImplicitTimezone();
            HashSet<AtomicMatchKey> seen = new HashSet<AtomicMatchKey>();
            List<Item> result = new List<Item>();
            SequenceIterator iter = arguments[0].iterate();
            Item item;
            while ((item = iter.next()) != null)
            {
                AtomicValue av = (AtomicValue)item;
                // Every NaN gets one shared key, so NaN appears once even though NaN eq NaN is
                // false.
                AtomicMatchKey key = av.isNaN() ? AtomicSortComparer.COLLATION_KEY_NaN : av.getXPathMatchKey(collator, timezone, ValueComparison.LANGUAGE_VERSION);
                // Add returns false for a key already seen, so only the first value of each group
                // is kept, in input order.
                if (seen.Add(key))
                {
                    result.Add(item);
                }
            }
            return SequenceExtent.makeSequenceExtent(result);
        }

        public override string getStreamerName() => "DistinctValues";
    }
}
