using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.qt4;

/// <summary>
/// fn:atomic-equal: true if the two values are the same key, as map keys are compared: no
/// collation or timezone applies, and values of incomparable types are simply unequal.
/// </summary>
public class AtomicEqual : SystemFunction {
    public override Sequence call(XPathContext context, Sequence[] arguments) {
        var a = (AtomicValue)arguments[0].head();
        var b = (AtomicValue)arguments[1].head();
        return BooleanValue.get(a.asMapKey(40).Equals(b.asMapKey(40)));
    }
}
