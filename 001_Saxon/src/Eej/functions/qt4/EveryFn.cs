/*
 * Returns true only if each item of the first argument passes the test, false at the first
 * failure, and true for an empty input.
 */
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.qt4;

public class EveryFn : SystemFunction {
    public override Sequence call(XPathContext context, Sequence[] arguments) {
        FunctionItem predicate = null;
        // With no predicate, items are judged by their effective boolean value; with one, the
        // predicate receives the item and its 1-based position.
        if (arguments.Length > 1) {
            predicate = (FunctionItem)arguments[1].head();
        }
        var iter = arguments[0].iterate();
        if (predicate == null) {
            Item i;
            while ((i = iter.next()) != null) {
                if (!i.effectiveBooleanValue()) {
                    iter.close();
                    return BooleanValue.FALSE;
                }
            }
        }
        else {
            int index = 0;
            Item i;
            while ((i = iter.next()) != null) {
                var result = (BooleanValue)dynamicCall(predicate, context, new Sequence[]{ i, Int64Value.makeIntegerValue(++index)}).head();
                // An empty predicate result counts as false, and the iterator is closed before the
                // early return.
                if (result == null || !result.getBooleanValue()) {
                    iter.close();
                    return BooleanValue.FALSE;
                }
            }
        }
        return BooleanValue.TRUE;
    }
}
