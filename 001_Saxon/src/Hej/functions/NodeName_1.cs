namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;
    using Type = Saxon.Hej.type.Type;

    /// <summary>
    /// fn:node-name($node): the name of an element, attribute or processing instruction, or the prefix of
    /// a namespace node, as a QName; empty for other nodes and for the default namespace node.
    /// </summary>
    public class NodeName_1 : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            NodeInfo node = (NodeInfo)arguments[0].head();
            switch (node?.getNodeKind())
            {
                case Type.ELEMENT:
                case Type.ATTRIBUTE:
                    return new QNameValue(node.getPrefix(), node.getNamespaceUri(), node.getLocalPart());
                case Type.PROCESSING_INSTRUCTION:
                case Type.NAMESPACE when node.getLocalPart().Length > 0:
                    return new QNameValue("", NamespaceUri.NULL, node.getLocalPart());
                default:
                    return EmptySequence.getInstance();
            }
        }
    }
}
