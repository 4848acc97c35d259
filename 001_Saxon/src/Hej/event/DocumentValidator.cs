namespace Saxon.Hej.@event
{
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.str;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;

    /// <summary>
    /// A filter that checks that a document being validated has exactly one element child and no
    /// text children, as a document node must to be valid; otherwise it fails with the given error code.
    /// </summary>
    public class DocumentValidator : ProxyReceiver
    {
        private readonly string errorCode;
        /// <summary>
        /// Element depth inside the document. Zero means the events are direct children of the
        /// document node.
        /// </summary>
        private int level;
        private bool inDocument, foundElement;

        public DocumentValidator(Receiver next, string errorCode) : base(next)
        {
            this.errorCode = errorCode;
        }

        public override void startDocument(int properties)
        {
            // State is reset on each document, so one instance can check several documents in
            // turn.
            inDocument = true;
            foundElement = false;
            base.startDocument(properties);
        }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties)
        {
            // Events outside a startDocument/endDocument pair are not checked.
            if (inDocument && level == 0)
            {
                if (foundElement)
                {
                    throw new XPathException("A valid document must have only one child element", errorCode, location);
                }
                foundElement = true;
            }
            level++;
            base.startElement(elemName, type, attributes, namespaces, location, properties);
        }

        public override void endElement()
        {
            level--;
            base.endElement();
        }

        public override void characters(UnicodeString chars, Location locationId, int properties)
        {
            // Whitespace-only text between top-level nodes is allowed.
            if (inDocument && level == 0 && !value.Whitespace.isAllWhite(chars))
            {
                throw new XPathException("A valid document must contain no text outside its element", errorCode, locationId);
            }
            base.characters(chars, locationId, properties);
        }

        public override void endDocument()
        {
            // The check fails only at the end, since an element may still come until then.
            if (inDocument && level == 0 && !foundElement)
            {
                throw new XPathException("A valid document must have a child element", errorCode, Saxon.Hej.expr.parser.Loc.NONE);
            }
            inDocument = false;
            base.endDocument();
        }
    }
}
