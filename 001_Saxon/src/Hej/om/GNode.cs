namespace Saxon.Hej.om
{
    /// <summary>A node in a tree of any kind: the common part of XML nodes and other tree nodes.</summary>
    public interface GNode : Item
    {
        /// <summary>The kind of node, as one of the node kind constants of <c>Saxon.Hej.type.Type</c>.</summary>
        int getNodeKind();

        /// <summary>The parent node, or null for a root.</summary>
        GNode getParent();

        /// <summary>Negative, zero or positive as this node precedes, is, or follows the other in document order.</summary>
        int compareOrder(GNode other);
    }
}
