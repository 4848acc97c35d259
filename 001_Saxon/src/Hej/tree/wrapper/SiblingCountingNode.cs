namespace Saxon.Hej.tree.wrapper
{
    using Saxon.Hej.om;

    /// <summary>A node that knows its position among its siblings (for an attribute, among the attributes of its element).</summary>
    public interface SiblingCountingNode : NodeInfo
    {
        /// <summary>The zero-based position of the node among its siblings.</summary>
        int getSiblingPosition();
    }
}
