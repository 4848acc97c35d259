namespace Saxon.Hej.expr.sort
{
    using Saxon.Hej.om;

    /// <summary>An ordering of nodes: document order within one tree, or across trees as well.</summary>
    public interface ItemOrderComparer
    {
        int compare(NodeInfo a, NodeInfo b);
    }
}
