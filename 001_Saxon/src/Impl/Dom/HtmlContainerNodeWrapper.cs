namespace Saxon.Impl.Dom
{
    using Saxon.Hej.tree.wrapper;

    /// <summary>The HTML wrappers that can stand as the parent of a wrapped node: the document wrapper and the node wrapper (which also wraps text and comments).</summary>
    public interface HtmlContainerNodeWrapper : SteppingNode
    {
    }
}
