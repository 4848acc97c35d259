namespace Saxon.Api
{
    /// <summary>The kinds of node in the XDM data model, as reported by <see cref="XdmNode.NodeKind"/>.</summary>
    public enum XdmNodeKind
    {
        Document,
        Element,
        Attribute,
        Text,
        Comment,
        ProcessingInstruction,
        Namespace
    }
}
