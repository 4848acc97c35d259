namespace Saxon.Hej.tree.wrapper
{
    using Saxon.Hej.om;

    /// <summary>A node that can step to its first child and its neighbouring siblings.</summary>
    public interface SteppingNode : NodeInfo
    {
        /// <summary>The next sibling, or null if there is none.</summary>
        SteppingNode getNextSibling();

        /// <summary>The previous sibling, or null if there is none.</summary>
        SteppingNode getPreviousSibling();

        /// <summary>The first child, or null if there is none.</summary>
        SteppingNode getFirstChild();

        /// <summary>The next element after this node in document order with the given name, not going beyond the subtree of the anchor (if any); null if there is none.</summary>
        SteppingNode getSuccessorElement(SteppingNode anchor, NamespaceUri uri, string local);
    }
}
