namespace Saxon.Hej.@event
{
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.str;
    using Saxon.Hej.type;

    /// <summary>
    /// A filter that sends a document to one of two receivers, chosen by the namespace of its first
    /// element: to the alternative if the element is in the given namespace, else to the primary.
    /// Events before that element are held back until the choice is made.
    /// </summary>
    public class Valve : ProxyReceiver
    {
        private readonly NamespaceUri testNamespace;
        private readonly Receiver alternative;
        private bool opened, documentStarted, decided, diverted;
        private int documentProperties;

        public Valve(NamespaceUri testNamespace, Receiver primary, Receiver alternative) : base(primary)
        {
            this.testNamespace = testNamespace;
            this.alternative = alternative;
        }

        public override void open() => opened = true;

        public override void startDocument(int properties)
        {
            documentStarted = true;
            documentProperties = properties;
        }

        private void decide(bool divert)
        {
            if (decided)
            {
                return;
            }
            decided = true;
            if (divert)
            {
                diverted = true;
                alternative.setPipelineConfiguration(getPipelineConfiguration());
                setUnderlyingReceiver(alternative);
            }
            if (opened)
            {
                nextReceiver.open();
            }
            if (documentStarted)
            {
                nextReceiver.startDocument(documentProperties);
            }
        }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties)
        {
            decide(elemName.hasURI(testNamespace));
            base.startElement(elemName, type, attributes, namespaces, location, properties);
        }

        public override void processingInstruction(string target, UnicodeString data, Location locationId, int properties)
        {
            decide(false);
            base.processingInstruction(target, data, locationId, properties);
        }

        public override void comment(UnicodeString chars, Location locationId, int properties)
        {
            decide(false);
            base.comment(chars, locationId, properties);
        }

        public override void endDocument()
        {
            decide(false);
            base.endDocument();
        }

        public override void close()
        {
            decide(false);
            base.close();
        }

        /// <summary>True if the events went to the alternative receiver.</summary>
        public bool wasDiverted() => diverted;
    }
}
