namespace Saxon.Impl.Dom
{
    using Saxon.Hej.tree.wrapper;

    /// <summary>A wrapped HTML node that can contain others: the document or an element (also, as the parent type, text and comment nodes).</summary>
    public interface HtmlContainerNodeWrapper : SteppingNode
    {
    }
}
