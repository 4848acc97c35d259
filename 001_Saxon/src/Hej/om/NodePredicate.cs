namespace Saxon.Hej.om
{
    /// <summary>A condition on nodes, used to filter the nodes an axis selects.</summary>
    public interface NodePredicate
    {
        bool test(GNode node);
    }
}
