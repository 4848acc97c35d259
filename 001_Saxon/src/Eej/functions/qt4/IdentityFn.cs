/*
 * Returns its argument sequence as is, the same object it received.
 */
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;

namespace Saxon.Eej.functions.qt4;

public class IdentityFn : SystemFunction {

    public override Sequence call(XPathContext context, Sequence[] arguments) {
        return arguments[0];
    }
}
