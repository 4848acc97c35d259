namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;
    using Type = Saxon.Hej.type.Type;

    /// <summary>fn:namespace-uri($node): the namespace URI of an element or attribute name, else the zero-length URI.</summary>
    public class NamespaceUri_1 : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            NodeInfo node = (NodeInfo)arguments[0].head();
            int kind = node == null ? Type.TEXT : node.getNodeKind();
            return new AnyURIValue(kind == Type.ELEMENT || kind == Type.ATTRIBUTE ? node.getNamespaceUri().ToString() : "");
        }
    }
}
