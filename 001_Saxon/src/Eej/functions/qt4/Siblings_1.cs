using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.qt4;

/// <summary>
/// fn:siblings($node): the node's parent's children, in document order, including the node itself;
/// just the node if it has no parent or is an attribute or namespace node.
/// </summary>
public class Siblings_1 : SystemFunction {
    public override Sequence call(XPathContext context, Sequence[] arguments) {
        var node = (GNode)arguments[0].head();
        if (node == null) {
            return EmptySequence.INSTANCE;
        }
        GNode parent = node.getParent();
        int kind = node.getNodeKind();
        if (parent == null || kind == Type.ATTRIBUTE || kind == Type.NAMESPACE) {
            return node;
        }
        return new LazySequence(parent.iterateChildAxis(null));
    }
}
