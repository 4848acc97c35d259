namespace Saxon.Hej.functions.hof
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.ExceptionServices;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.sort;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;

    /// <summary>
    /// fn:sort($input, $collation?, $key?): the items of $input in the order of their sort keys (the
    /// atomized item, or the result of $key), stable. An empty collation argument means the default collation.
    /// </summary>
    public class Sort : CollatingFunctionFixed
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            FunctionItem key = arguments.Length > 2 ? (FunctionItem)arguments[2].head() : null;
            List<Item> items = new List<Item>(arguments[0].materialize().asIterable());
            return SequenceExtent.makeSequenceExtent(sort(items, key, collatorArgument(arguments, 1, context), context));
        }

        /// <summary>
        /// The values (items or array members) ordered by their keys: the atomized value, or the atomized result
        /// of the key function. Keys compare as sequences, item by item, a prefix first; untyped values
        /// compare as strings under the collation, NaN before other numbers, equal unordered values (QNames) as equal; incomparable keys raise XPTY0004.
        /// </summary>
        public static List<T> sort<T>(List<T> values, FunctionItem key, StringCollator collator, XPathContext context) where T : GroundedValue
        {
            List<AtomicValue[]> keys = new List<AtomicValue[]>(values.Count);
            foreach (T v in values)
            {
                GroundedValue k = key == null ? v : dynamicCall(key, context, new Sequence[] { v }).materialize();
                List<AtomicValue> atoms = new List<AtomicValue>();
                foreach (Item item in k.asIterable())
                {
                    atoms.AddRange(item.atomize());
                }
                keys.Add(atoms.ToArray());
            }
            AtomicComparer comparer = new GenericAtomicComparer(collator, 31, context);
            List<int> order = new List<int>(values.Count);
            for (int i = 0; i < values.Count; i++)
            {
                order.Add(i);
            }
            try
            {
                order.Sort((a, b) =>
                {
                    int c = compareKeys(keys[a], keys[b], comparer);
                    return c != 0 ? c : a.CompareTo(b);
                });
            }
            catch (InvalidOperationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
            return order.ConvertAll(i => values[i]);
        }

        private static int compareKeys(AtomicValue[] a, AtomicValue[] b, AtomicComparer comparer)
        {
            for (int i = 0; ; i++)
            {
                if (i == a.Length || i == b.Length)
                {
                    return a.Length.CompareTo(b.Length);
                }
                int c = a[i] is QualifiedNameValue && comparer.comparesEqual(a[i], b[i]) ? 0 : comparer.compareAtomicValues(a[i], b[i]);
                if (c != 0)
                {
                    return c;
                }
            }
        }
    }
}
