using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.qt4;

/// <summary>
/// fn:some: true if some item satisfies the predicate (called with the item and its 1-based
/// position), or without a predicate, if some item's effective boolean value is true. An empty
/// input returns false.
/// </summary>
public class SomeFn : SystemFunction {
    public override Sequence call(XPathContext context, Sequence[] arguments) {
        FunctionItem predicate = arguments.Length > 1 ? (FunctionItem)arguments[1].head() : null;
        var iter = arguments[0].iterate();
        int position = 0;
        Item i;
        while ((i = iter.next()) != null) {
            if (SubsequenceWhere.test(predicate, i, ++position, context)) {
                iter.close();
                return BooleanValue.TRUE;
            }
        }
        return BooleanValue.FALSE;
    }
}
