namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;
    using Type = Saxon.Hej.type.Type;

    /// <summary>
    /// fn:document-uri($node): for a document node, the absolute URI it was loaded from (as the document
    /// pool knows it, else its system identifier if that is absolute); empty for other nodes.
    /// </summary>
    public class DocumentUri_1 : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            NodeInfo node = (NodeInfo)arguments[0].head();
            if (node == null || node.getNodeKind() != Type.DOCUMENT)
            {
                return EmptySequence.getInstance();
            }
            string uri = context.getController().getDocumentPool().getDocumentURI(node) ?? node.getSystemId();
            return uri != null && global::System.Uri.IsWellFormedUriString(uri, global::System.UriKind.Absolute) ? new AnyURIValue(uri) : EmptySequence.getInstance();
        }
    }
}
