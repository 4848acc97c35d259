using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.qt4;

/// <summary>
/// fn:take-while: the leading items of the input for which the predicate (called with the item and
/// its 1-based position) is true, stopping at the first for which it is false or empty. Without a
/// predicate, each item's effective boolean value is tested.
/// </summary>
public class TakeWhile : SystemFunction {
    public override Sequence call(XPathContext context, Sequence[] arguments) {
        FunctionItem predicate = arguments.Length > 1 ? (FunctionItem)arguments[1].head() : null;
        var iter = arguments[0].iterate();
        var result = new List<Item>();
        Item i;
        while ((i = iter.next()) != null) {
            if (!SubsequenceWhere.test(predicate, i, result.Count + 1, context)) {
                iter.close();
                break;
            }
            result.Add(i);
        }
        return SequenceExtent.makeSequenceExtent(result);
    }
}
