using System.Runtime.CompilerServices;
using System.Threading;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.qt4;

/// <summary>
/// fn:function-identity: a string that is the same for two function items exactly when they are the
/// same function. A built-in function is identified by its name and arity; any other function item
/// (including maps and arrays) by the item itself.
/// </summary>
public class FunctionIdentity : SystemFunction {
    private static readonly ConditionalWeakTable<FunctionItem, string> identities = new ConditionalWeakTable<FunctionItem, string>();
    private static long counter;

    public override Sequence call(XPathContext context, Sequence[] arguments) {
        var f = (FunctionItem)arguments[0].head();
        if (f is SystemFunction sf) {
            return new StringValue(sf.getFunctionName().getEQName() + "#" + sf.getArity());
        }
        return new StringValue(identities.GetValue(f, _ => "f" + Interlocked.Increment(ref counter)));
    }
}
