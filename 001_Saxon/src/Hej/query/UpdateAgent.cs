namespace Saxon.Hej.query
{
    using Saxon.Hej.om;

    /// <summary>Called, after an updating query has run, for each tree the update changed.</summary>
    public delegate void UpdateAgent(NodeInfo node, Controller controller);
}
