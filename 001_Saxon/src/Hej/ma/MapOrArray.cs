namespace Saxon.Hej.ma
{
    using Saxon.Hej.ma.jnode;
    using Saxon.Hej.om;

    /// <summary>A map or an array: the items that can be the content of a JSON tree.</summary>
    public interface MapOrArray : FunctionItem
    {
        /// <summary>The root JNode of the tree over this map or array; the same node each time.</summary>
        RootJNode obtainRootJNode() => RootJNode.obtainRootJNode(this);
    }
}
