using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.qt4;

/// <summary>
/// fn:do-until($input, $action, $predicate): applies the action to the current value (first the
/// input) and its 1-based round number, then stops with the action's result if the predicate,
/// given that result and the round number, is true; otherwise the result is the next value.
/// </summary>
public class DoUntilFn : SystemFunction {
    public override Sequence call(XPathContext context, Sequence[] arguments) {
        GroundedValue v = arguments[0].materialize();
        FunctionItem action = (FunctionItem)arguments[1].head();
        FunctionItem predicate = (FunctionItem)arguments[2].head();
        for (int i = 1; ; i++) {
            v = dynamicCall(action, context, args(action, v, i)).materialize();
            var done = (BooleanValue)dynamicCall(predicate, context, args(predicate, v, i)).head();
            if (done != null && done.getBooleanValue()) {
                return v;
            }
        }
    }

    /// <summary>The value and the round number, as many of them as the function's arity takes.</summary>
    private static Sequence[] args(FunctionItem f, GroundedValue v, int round) {
        return f.getArity() switch {
            0 => System.Array.Empty<Sequence>(),
            1 => new Sequence[]{v},
            _ => new Sequence[]{v, Int64Value.makeIntegerValue(round)}
        };
    }
}
