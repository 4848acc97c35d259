using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.qt4;

/// <summary>
/// fn:subsequence-where($input, $from, $to): the items from the first that satisfies $from up to and
/// including the first item at or after it that satisfies $to. An absent $from matches the first
/// item; an absent $to matches none, so the result runs to the end.
/// </summary>
public class SubsequenceWhere : SystemFunction {
    public override Sequence call(XPathContext context, Sequence[] arguments) {
        FunctionItem from = arguments.Length > 1 ? (FunctionItem)arguments[1].head() : null;
        FunctionItem to = arguments.Length > 2 ? (FunctionItem)arguments[2].head() : null;
        var iter = arguments[0].iterate();
        var result = new List<Item>();
        int position = 0;
        Item i;
        while ((i = iter.next()) != null) {
            position++;
            if (result.Count == 0 && from != null && !test(from, i, position, context)) {
                continue;
            }
            result.Add(i);
            if (to != null && test(to, i, position, context)) {
                iter.close();
                break;
            }
        }
        return SequenceExtent.makeSequenceExtent(result);
    }

    /// <summary>
    /// Applies a predicate to an item and its position, passing as many of the two as the
    /// predicate's arity takes; an empty result counts as false. A null predicate tests the item's
    /// effective boolean value.
    /// </summary>
    internal static bool test(FunctionItem predicate, Item item, int position, XPathContext context) {
        if (predicate == null) {
            return item.effectiveBooleanValue();
        }
        Sequence[] args = predicate.getArity() switch {
            0 => System.Array.Empty<Sequence>(),
            1 => new Sequence[]{item},
            _ => new Sequence[]{item, Int64Value.makeIntegerValue(position)}
        };
        var result = (BooleanValue)dynamicCall(predicate, context, args).head();
        return result != null && result.getBooleanValue();
    }
}
