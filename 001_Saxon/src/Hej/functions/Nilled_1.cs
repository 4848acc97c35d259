namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;
    using Type = Saxon.Hej.type.Type;

    /// <summary>fn:nilled($node): whether an element is nilled; empty for other nodes.</summary>
    public class Nilled_1 : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            NodeInfo node = (NodeInfo)arguments[0].head();
            // Empty input and non-element nodes give the empty sequence. Only elements give true
            // or false.
            return node == null || node.getNodeKind() != Type.ELEMENT ? EmptySequence.getInstance() : BooleanValue.get(node.isNilled());
        }
    }
}
