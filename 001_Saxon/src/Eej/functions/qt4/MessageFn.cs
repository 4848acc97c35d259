/*
 * Runs the inherited Trace call on the same arguments, discards its result and always returns the
 * empty sequence.
 */
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.@value;

namespace Saxon.Eej.functions.qt4;

public class MessageFn : Trace {
    public override Sequence call(XPathContext context, Sequence[] arguments) {
        base.call(context, arguments);
        return EmptySequence.INSTANCE;
    }
}
