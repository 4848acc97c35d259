using System.Xml;

namespace Saxon.Impl.Helpers
{

    public class XmlWriterReceiver : Saxon.Hej.@event.TreeReceiver
    {

        private readonly XmlWriter writer;
        private bool closeAfterUse = true;

        /// <summary>
        /// The base receiver is built over a Sink for pipe. The overridden events below write
        /// straight to writer.
        /// </summary>
        public XmlWriterReceiver(XmlWriter writer, Saxon.Hej.@event.PipelineConfiguration pipe) : base(new Saxon.Hej.@event.Sink(pipe))
        {
            this.writer = writer;
        }

        public void setCloseAfterUse(bool close)
        {
            closeAfterUse = close;
        }

        public override void characters(Saxon.Hej.str.UnicodeString chars, Saxon.Hej.s9api.Location locationId, int properties)
        {
            writer.WriteString(chars.ToString());
        }

        public override void close()
        {
            // closeAfterUse defaults to true. With false the writer is only flushed, so a caller
            // that owns it can keep writing to it.
            if (closeAfterUse)
            {
                writer.Close();
            }
            else
            {
                writer.Flush();
            }
        }

        public override void comment(Saxon.Hej.str.UnicodeString content, Saxon.Hej.s9api.Location locationId, int properties)
        {
            writer.WriteComment(content.ToString());
        }

        public override void endDocument()
        {
            writer.WriteEndDocument();
        }

        public override void endElement()
        {
            writer.WriteEndElement();
        }

        public override void open()
        {

        }

        public override void processingInstruction(string name, Saxon.Hej.str.UnicodeString data, Saxon.Hej.s9api.Location locationId, int properties)
        {
            writer.WriteProcessingInstruction(name, data.ToString());
        }

        public override void setUnparsedEntity(string name, string systemID, string publicID)
        {
            // do nothing
        }

        public override void startDocument(int properties)
        {
            writer.WriteStartDocument();
        }

        public override void startElement(Saxon.Hej.om.NodeName elemName, Saxon.Hej.type.SchemaType type, Saxon.Hej.om.AttributeMap attributes, Saxon.Hej.om.NamespaceMap namespaces, Saxon.Hej.s9api.Location location, int properties)
        {
            writer.WriteStartElement(elemName.getPrefix(), elemName.getLocalPart(), elemName.getURI());
            // Namespace declarations are written as attributes before the ordinary attributes. All
            // of them come before any content, since XmlWriter accepts attributes only at that
            // point.
            foreach (Saxon.Hej.om.NamespaceBinding b in namespaces)
            {
                if (b.getPrefix().Length == 0)
                {
                    // An empty prefix means the default namespace, so it is written as a plain
                    // xmlns attribute.
                    writer.WriteAttributeString("", "xmlns", null, b.getNamespaceUri().ToString());
                }
                else
                {
                    writer.WriteAttributeString("xmlns", b.getPrefix(), null, b.getNamespaceUri().ToString());
                }
            }
            foreach (Saxon.Hej.om.AttributeInfo att in attributes)
            {
                Saxon.Hej.om.NodeName name = att.getNodeName();
                writer.WriteAttributeString(name.getPrefix(),
                        name.getLocalPart(),
                        name.getURI(),
                        att.getValue().ToString());
            }
        }

        public override bool usesTypeAnnotations()
        {
            return false;
        }
    }
}
