namespace Saxon.Eej.functions.qt4
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.sort;
    using Saxon.Hej.functions;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>
    /// fn:duplicate-values($values): each value that occurs more than once, delivered once, in the order
    /// of its second occurrence. Values are compared as by distinct-values: under the collation, NaN equal to NaN.
    /// </summary>
    public class DuplicateValues : CollatingFunctionFixed
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            return new LazySequence(new DuplicatesIterator(arguments[0].iterate(), getStringCollator(), context));
        }

        /// <summary>Iterates over the duplicates among the atomic values of a base iterator, reading it only as far as needed.</summary>
        public class DuplicatesIterator : SequenceIterator
        {
            private readonly SequenceIterator baseIterator;
            private readonly StringCollator collator;
            private readonly int implicitTimezone;
            private readonly Dictionary<AtomicMatchKey, bool> seen = new Dictionary<AtomicMatchKey, bool>();

            public DuplicatesIterator(SequenceIterator baseIterator, StringCollator collator, XPathContext context)
            {
                this.baseIterator = baseIterator;
                this.collator = collator;
                implicitTimezone = context.getImplicitTimezone();
            }

            public Item next()
            {
                Item item;
                while ((item = baseIterator.next()) != null)
                {
                    AtomicValue av = (AtomicValue)item;
                    AtomicMatchKey key = av.isNaN() ? AtomicSortComparer.COLLATION_KEY_NaN : av.getXPathMatchKey(collator, implicitTimezone, ValueComparison.LANGUAGE_VERSION);
                    if (!seen.TryGetValue(key, out bool reported))
                    {
                        seen[key] = false;
                    }
                    else if (!reported)
                    {
                        seen[key] = true;
                        return item;
                    }
                }
                return null;
            }

            public void close()
            {
                baseIterator.close();
            }
        }
    }
}
