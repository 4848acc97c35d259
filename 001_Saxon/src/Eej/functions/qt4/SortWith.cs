using System.Collections.Generic;
using System.Linq;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.qt4;

/// <summary>
/// fn:sort-with($input, $comparators): a stable sort of the input. Each comparator returns a
/// negative, zero or positive integer; a later comparator is consulted only when the earlier ones
/// all return zero.
/// </summary>
public class SortWith : SystemFunction {
    public override Sequence call(XPathContext context, Sequence[] arguments) {
        var comparators = arguments[1].materialize().asIterable().Cast<FunctionItem>().ToList();
        var comparer = Comparer<Item>.Create((a, b) => {
            foreach (FunctionItem c in comparators) {
                long r = ((IntegerValue)dynamicCall(c, context, new Sequence[]{a, b}).head()).longValue();
                if (r != 0) {
                    return r < 0 ? -1 : 1;
                }
            }
            return 0;
        });
        return SequenceExtent.makeSequenceExtent(stableSort(arguments[0].materialize().asIterable(), comparer));
    }

    /// <summary>A stable sort; an error raised while comparing is rethrown as it was raised.</summary>
    internal static List<T> stableSort<T>(IEnumerable<T> items, IComparer<T> comparer) {
        try {
            return items.OrderBy(i => i, comparer).ToList();
        } catch (System.InvalidOperationException e) when (e.InnerException != null) {
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            throw;
        }
    }
}
