/*
 * Returns true when the first item of the argument, read as an atomic value, reports NaN, and
 * false otherwise.
 */
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.@value;

namespace Saxon.Eej.functions.qt4;

public class IsNaN : SystemFunction {

    public override BooleanValue call(XPathContext context, Sequence[] arguments) {
        return BooleanValue.get(((AtomicValue) arguments[0].head()).isNaN());
    }

}
