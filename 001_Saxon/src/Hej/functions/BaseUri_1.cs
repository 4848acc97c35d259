namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;
    using Type = Saxon.Hej.type.Type;

    /// <summary>fn:base-uri($node): the base URI of the node; empty if it has none, and for namespace nodes.</summary>
    public class BaseUri_1 : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            NodeInfo node = (NodeInfo)arguments[0].head();
            string uri = node == null || node.getNodeKind() == Type.NAMESPACE ? null : node.getBaseURI();
            return uri == null ? EmptySequence.getInstance() : new AnyURIValue(uri);
        }
    }
}
