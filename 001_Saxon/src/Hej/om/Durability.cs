namespace Saxon.Hej.om
{
    /// <summary>How long the nodes of a tree remain available once created.</summary>
    public enum Durability
    {
        /// <summary>The tree lasts as long as it is referenced, for example a source document.</summary>
        LASTING,
        /// <summary>A temporary tree built during a transformation.</summary>
        TEMPORARY,
        /// <summary>A tree that can be updated in place.</summary>
        MUTABLE,
        /// <summary>A streamed tree whose nodes are discarded once processed.</summary>
        FLEETING,
        UNDEFINED
    }
}
