using System.Collections.Generic;
using System.Linq;
using Saxon.Hej.expr;
using Saxon.Hej.expr.sort;
using Saxon.Hej.functions;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.qt4;

/// <summary>
/// fn:sort-by($input, $keys): a stable sort by one or more sort keys. Each key record may give a key
/// function (default fn:data#1), a collation (default: the default collation) and an order
/// ("ascending" or "descending"). Key values are compared as by fn:sort: item by item, NaN first,
/// a sequence before any longer sequence it starts.
/// </summary>
public class SortBy : SystemFunction {
    public static readonly RecordType sortKeyRecord = RecordType.nonExtensible(
        new RecordType.Field("key", SequenceType.optional(new SpecificFunctionType(
            new[]{SequenceType.SINGLE_ITEM, SequenceType.ATOMIC_SEQUENCE})), true),
        new RecordType.Field("collation", SequenceType.OPTIONAL_STRING, true),
        new RecordType.Field("order", SequenceType.optional(EnumerationUnionType.of("ascending", "descending")), true));

    private sealed class Key {
        internal FunctionItem function;
        internal AtomicComparer comparer;
        internal bool descending;
    }

    public override Sequence call(XPathContext context, Sequence[] arguments) {
        var keys = new List<Key>();
        foreach (Item k in arguments[1].materialize().asIterable()) {
            var record = (MapItem)k;
            GroundedValue collation = record.get(new StringValue("collation"));
            GroundedValue order = record.get(new StringValue("order"));
            keys.Add(new Key {
                function = record.get(new StringValue("key"))?.head() as FunctionItem,
                comparer = makeComparer(collation?.head()?.getStringValue(), context),
                descending = order?.head()?.getStringValue() == "descending"
            });
        }
        // With no key records, the items themselves are atomized and compared ascending under the
        // default collation.
        if (keys.Count == 0) {
            keys.Add(new Key { comparer = makeComparer(null, context) });
        }
        var input = arguments[0].materialize().asIterable().ToList();
        // Keys are computed once per item up front, so each key function runs once per item rather
        // than on every comparison.
        var keyValues = input.Select(item => keys.Select(k => keyValue(k.function, item, context)).ToArray()).ToList();
        // Indexes are sorted rather than items so the comparer can look up the precomputed keys.
        // The stable sort keeps tied items in input order.
        var sorted = SortWith.stableSort(Enumerable.Range(0, input.Count), Comparer<int>.Create((x, y) => {
            for (int k = 0; k < keys.Count; k++) {
                int c = compareSequences(keyValues[x][k], keyValues[y][k], keys[k].comparer);
                if (c != 0) {
                    // Descending reverses only this key's result. Later keys are consulted only
                    // when this one ties.
                    return keys[k].descending ? -c : c;
                }
            }
            return 0;
        }));
        return SequenceExtent.makeSequenceExtent(sorted.Select(i => input[i]).ToList());
    }

    private AtomicComparer makeComparer(string collationName, XPathContext context) {
        // A key record without a collation uses the default collation of the static context.
        collationName ??= getRetainedStaticContext()?.getDefaultCollationName();
        var collator = context.getConfiguration().getCollation(collationName);
        if (collator == null) {
            throw new XPathException("Unknown collation " + collationName, "FOCH0002");
        }
        return new GenericAtomicComparer(collator, 40, context);
    }

    private static List<AtomicValue> keyValue(FunctionItem f, Item item, XPathContext context) {
        var result = new List<AtomicValue>();
        // Without a key function the item itself is atomized, as fn:data would do.
        foreach (Item i in (f == null ? item : dynamicCall(f, context, new Sequence[]{item}).materialize()).asIterable()) {
            result.AddRange(i.atomize());
        }
        return result;
    }

    private static int compareSequences(List<AtomicValue> a, List<AtomicValue> b, AtomicComparer comparer) {
        for (int i = 0; i < a.Count && i < b.Count; i++) {
            int c = comparer.compareAtomicValues(a[i], b[i]);
            if (c != 0) {
                return c;
            }
        }
        // When all shared positions are equal, the shorter sequence comes first, so an empty key
        // sorts before any non-empty one.
        return a.Count.CompareTo(b.Count);
    }
}
