/*
 * Returns the position of the supplied JNode as an integer, or the empty sequence when no node is
 * supplied or the node reports -1.
 */
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.ma.jnode;
using Saxon.Hej.om;
using Saxon.Hej.@value;

namespace Saxon.Eej.functions.qt4;

public class JNodePositionFn : SystemFunction {

    public override Sequence call(XPathContext context, Sequence[] arguments) {
        JNode node = (JNode) arguments[0].head();
        if (node == null) {
            return EmptySequence.INSTANCE;
        }
        int position = node.getPosition();
        Sequence p = position != -1 ? Int64Value.makeIntegerValue(position) : EmptySequence.INSTANCE;
        return p;
    }
}
