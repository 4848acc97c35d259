namespace Saxon.Api.Support
{
    using System;
    using System.Xml;
    using Saxon.Hej;
    using Saxon.Hej.@event;
    using Saxon.Hej.tree.tiny;

    /// <summary>An XML resource, returned by a <see cref="ResourceResolver"/>, read from an XmlReader positioned at its start.</summary>
    public class XmlReaderResource : IResource
    {
        public XmlReaderResource(XmlReader reader)
        {
            XmlReader = reader;
        }

        public XmlReader XmlReader { get; }

        /// <summary>The base URI of the reader, or null if it has none.</summary>
        public Uri ResourceUri => string.IsNullOrEmpty(XmlReader.BaseURI) ? null : new Uri(XmlReader.BaseURI);

        public string ContentType => "application/xml";

        /// <summary>The document read, as a node of a tree of its own.</summary>
        public XdmItem GetXdmItem()
        {
            TinyBuilder builder = new TinyBuilder(new Configuration().makePipelineConfiguration());
            Sender.send(ResourceToSource.convert(this), builder, null);
            return new XdmNode(builder.getCurrentRoot());
        }
    }
}
