namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.tree.util;
    using Saxon.Hej.value;
    using Type = Saxon.Hej.type.Type;

    /// <summary>
    /// fn:path($node): a path expression that selects the node from the root of its tree, with names
    /// written as EQNames (<c>/Q{}a[1]/@b</c>); a tree whose root is not a document node starts with
    /// <c>Q{http://www.w3.org/2005/xpath-functions}root()</c>.
    /// </summary>
    public class PathFn : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            NodeInfo node = (NodeInfo)arguments[0].head();
            if (node == null)
            {
                return EmptySequence.getInstance();
            }
            string path = "";
            for (; node.getParent() is NodeInfo parent; node = parent)
            {
                path = "/" + step(node, context) + path;
            }
            if (node.getNodeKind() == Type.DOCUMENT)
            {
                return new StringValue(path.Length == 0 ? "/" : path);
            }
            return new StringValue("Q{" + NamespaceUri.FN + "}root()" + path);
        }

        private static string step(NodeInfo node, XPathContext context)
        {
            string eqName = "Q{" + node.getNamespaceUri() + "}" + node.getLocalPart();
            switch (node.getNodeKind())
            {
                case Type.ELEMENT:
                    return eqName + "[" + Navigator.getNumberSimple(node, context) + "]";
                case Type.ATTRIBUTE:
                    return "@" + (node.getNamespaceUri().isEmpty() ? node.getLocalPart() : eqName);
                case Type.TEXT:
                    return "text()[" + Navigator.getNumberSimple(node, context) + "]";
                case Type.COMMENT:
                    return "comment()[" + Navigator.getNumberSimple(node, context) + "]";
                case Type.PROCESSING_INSTRUCTION:
                    return "processing-instruction(" + node.getLocalPart() + ")[" + Navigator.getNumberSimple(node, context) + "]";
                default:
                    return node.getLocalPart().Length > 0 ? "namespace::" + node.getLocalPart()
                        : "namespace::*[Q{" + NamespaceUri.FN + "}local-name()=\"\"]";
            }
        }
    }
}
