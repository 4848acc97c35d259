namespace Saxon.Hej.@event
{
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.str;
    using Saxon.Hej.type;

    /// <summary>A receiver that discards every event: the end of a pipeline whose output is not wanted.</summary>
    public class Sink : SequenceReceiver
    {
        public Sink(PipelineConfiguration pipe) : base(pipe)
        {
        }

        /// <summary>
        /// Every event is dropped, and append never calls decompose. Any item, even a function
        /// item, is accepted without error.
        /// </summary>
        public override void open() { }
        public override void close() { }
        public override void startDocument(int properties) { }
        public override void endDocument() { }
        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties) { }
        public override void endElement() { }
        public override void characters(UnicodeString chars, Location locationId, int properties) { }
        public override void processingInstruction(string target, UnicodeString data, Location locationId, int properties) { }
        public override void comment(UnicodeString chars, Location locationId, int properties) { }
        public override void append(Item item, Location locationId, int copyNamespaces) { }
        /// <summary>
        /// Reporting false tells upstream that type annotations need not be kept for this
        /// destination.
        /// </summary>
        public override bool usesTypeAnnotations() => false;
    }
}
