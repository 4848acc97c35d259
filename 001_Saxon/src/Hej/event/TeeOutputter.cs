namespace Saxon.Hej.@event
{
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.str;
    using Saxon.Hej.type;

    /// <summary>A receiver that sends a copy of every event it receives to two destinations.</summary>
    public class TeeOutputter : SequenceReceiver
    {
        private Receiver seq1;
        private Receiver seq2;

        public TeeOutputter(Receiver seq1, Receiver seq2) : base(seq1.getPipelineConfiguration())
        {
            this.seq1 = seq1;
            this.seq2 = seq2;
        }

        public Receiver getFirstDestination() => seq1;

        public void setFirstDestination(Receiver seq1)
        {
            this.seq1 = seq1;
        }

        public Receiver getSecondDestination() => seq2;

        public void setSecondDestination(Receiver seq2)
        {
            this.seq2 = seq2;
        }

        public override void setUnparsedEntity(string name, string systemID, string publicID)
        {
            seq1.setUnparsedEntity(name, systemID, publicID);
            seq2.setUnparsedEntity(name, systemID, publicID);
        }

        public override void append(Item item, Location locationId, int properties)
        {
            seq1.append(item, locationId, properties);
            seq2.append(item, locationId, properties);
        }

        public override void open()
        {
            base.open();
            seq1.open();
            seq2.open();
        }

        public override void startDocument(int properties)
        {
            seq1.startDocument(properties);
            seq2.startDocument(properties);
        }

        public override void endDocument()
        {
            seq1.endDocument();
            seq2.endDocument();
        }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties)
        {
            seq1.startElement(elemName, type, attributes, namespaces, location, properties);
            seq2.startElement(elemName, type, attributes, namespaces, location, properties);
        }

        public override void endElement()
        {
            seq1.endElement();
            seq2.endElement();
        }

        public override void characters(UnicodeString chars, Location locationId, int properties)
        {
            seq1.characters(chars, locationId, properties);
            seq2.characters(chars, locationId, properties);
        }

        public override void processingInstruction(string target, UnicodeString data, Location locationId, int properties)
        {
            seq1.processingInstruction(target, data, locationId, properties);
            seq2.processingInstruction(target, data, locationId, properties);
        }

        public override void comment(UnicodeString chars, Location locationId, int properties)
        {
            seq1.comment(chars, locationId, properties);
            seq2.comment(chars, locationId, properties);
        }

        public override void close()
        {
            seq1.close();
            seq2.close();
        }

        /// <summary>True if either destination wants type annotations.</summary>
        public override bool usesTypeAnnotations() => seq1.usesTypeAnnotations() || seq2.usesTypeAnnotations();
    }
}
