using Saxon.Hej.expr;
using Saxon.Hej.expr.sort;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.qt4;

/// <summary>
/// fn:all-equal: true if all the values are equal to one another as distinct-values compares them
/// (under the collation, NaN equal to NaN); true for an empty or one-item input.
/// </summary>
public class AllEqual : CollatingFunctionFixed {
    public override Sequence call(XPathContext context, Sequence[] arguments) {
        var collator = getStringCollator();
        int tz = context.getImplicitTimezone();
        var iter = arguments[0].iterate();
        AtomicMatchKey first = null;
        Item item;
        while ((item = iter.next()) != null) {
            var av = (AtomicValue)item;
            AtomicMatchKey key = av.isNaN() ? AtomicSortComparer.COLLATION_KEY_NaN : av.getXPathMatchKey(collator, tz, ValueComparison.LANGUAGE_VERSION);
            if (first == null) {
                first = key;
            } else if (!first.Equals(key)) {
                iter.close();
                return BooleanValue.FALSE;
            }
        }
        return BooleanValue.TRUE;
    }
}
