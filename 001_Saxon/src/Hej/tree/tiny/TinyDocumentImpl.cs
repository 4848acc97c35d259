namespace Saxon.Hej.tree.tiny
{
    /// <summary>The document node of a tiny tree.</summary>
    public sealed class TinyDocumentImpl : TinyParentNodeImpl
    {
        public TinyDocumentImpl(TinyTree tree, int nodeNr) : base(tree, nodeNr)
        {
        }

        public override string getBaseURI() => tree.getBaseURI();
    }
}
