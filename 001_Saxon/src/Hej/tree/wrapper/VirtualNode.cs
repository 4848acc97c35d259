namespace Saxon.Hej.tree.wrapper
{
    using Saxon.Hej.om;

    /// <summary>A node that stands for a node of some other tree model.</summary>
    public interface VirtualNode : NodeInfo
    {
        /// <summary>The node of the other model that this node wraps.</summary>
        object getUnderlyingNode();
    }
}
