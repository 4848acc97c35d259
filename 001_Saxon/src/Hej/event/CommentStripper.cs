namespace Saxon.Hej.@event
{
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.str;
    using Saxon.Hej.type;

    /// <summary>
    /// A filter that removes comments and processing instructions, and joins the text on either
    /// side of a removed node into a single text node.
    /// </summary>
    public class CommentStripper : ProxyReceiver
    {
        private readonly UnicodeBuilder buffer = new UnicodeBuilder();
        /// <summary>
        /// This is the location of the first chunk in the buffer; text joined across removed nodes
        /// reports that location.
        /// </summary>
        private Location bufferLocation;

        public CommentStripper(Receiver next) : base(next)
        {
        }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties)
        {
            flush();
            nextReceiver.startElement(elemName, type, attributes, namespaces, location, properties);
        }

        public override void endElement()
        {
            flush();
            nextReceiver.endElement();
        }

        public override void endDocument()
        {
            flush();
            nextReceiver.endDocument();
        }

        public override void append(Item item, Location locationId, int copyNamespaces)
        {
            flush();
            nextReceiver.append(item, locationId, copyNamespaces);
        }

        public override void characters(UnicodeString chars, Location locationId, int properties)
        {
            // The location is taken only when the buffer is empty, so later chunks keep the first
            // chunk's location.
            if (buffer.isEmpty())
            {
                bufferLocation = locationId;
            }
            buffer.append(chars);
        }

        /// <summary>
        /// Nothing is flushed here, so text before and after the removed node stays in one buffer
        /// and goes on as one text node.
        /// </summary>
        public override void comment(UnicodeString chars, Location locationId, int properties)
        {
        }

        public override void processingInstruction(string target, UnicodeString data, Location locationId, int properties)
        {
        }

        /// <summary>
        /// Buffered text goes on before any structural event, so it stays in document order;
        /// endDocument also flushes, so trailing text is not lost.
        /// </summary>
        private void flush()
        {
            if (!buffer.isEmpty())
            {
                // The joined text goes on with NONE, so the properties of the separate chunks are
                // not kept.
                nextReceiver.characters(buffer.toUnicodeString(), bufferLocation, ReceiverOption.NONE);
                buffer.clear();
            }
        }
    }
}
