/*
 * Returns the content of the supplied JNode, or the empty sequence when no node is supplied.
 */
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.ma.jnode;
using Saxon.Hej.om;
using Saxon.Hej.@value;

namespace Saxon.Eej.functions.qt4;

public class JValueFn : SystemFunction {

    public override Sequence call(XPathContext context, Sequence[] arguments)  {
        JNode node = (JNode) arguments[0].head();
        if (node == null) {
            return EmptySequence.INSTANCE;
        }
        return node.getContent();
    }
}
