namespace Saxon.Impl.XDoc
{
    using System.Xml.Linq;
    using Saxon.Hej;
    using Saxon.Hej.om;

    /// <summary>A LINQ to XML document viewed as a tree: its root node is the wrapper of the document.</summary>
    public class XDocumentTree : GenericTreeInfo
    {
        public XDocumentTree(XDocument doc, string baseURI, Configuration config) : base(config)
        {
            setSystemId(baseURI);
            setRootNode(XNodeWrapper.makeWrapper(doc, this));
        }
    }
}
