namespace Saxon.Hej.@event
{
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.str;
    using Saxon.Hej.type;

    /// <summary>An outputter that discards every event.</summary>
    public class SinkOutputter : Outputter
    {
        /// <summary>
        /// These are held only so that the getters return what was set. Nothing reads them
        /// otherwise.
        /// </summary>
        private PipelineConfiguration pipe;
        private string systemId;

        public void setPipelineConfiguration(PipelineConfiguration pipe) => this.pipe = pipe;
        public PipelineConfiguration getPipelineConfiguration() => pipe;
        public void setSystemId(string systemId) => this.systemId = systemId;
        public string getSystemId() => systemId;
        public void open() { }
        public void close() { }
        public void startDocument(int properties) { }
        public void endDocument() { }
        public void setUnparsedEntity(string name, string systemID, string publicID) { }
        public void startElement(NodeName elemName, SchemaType typeCode, Location location, int properties) { }
        public void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties) { }
        public void @namespace(string prefix, NamespaceUri namespaceUri, int properties) { }
        public void namespaces(NamespaceBindingSet bindings, int properties) { }
        public void attribute(NodeName attName, SimpleType typeCode, string value, Location location, int properties) { }
        public void startContent() { }
        public void endElement() { }
        public void characters(UnicodeString chars, Location location, int properties) { }
        /// <summary>
        /// A new UnicodeBuilder is returned on each call. Nothing passes what it receives on to
        /// this outputter.
        /// </summary>
        public UniStringConsumer getStringReceiver(bool asTextNode, Location loc) => new UnicodeBuilder();
        public void processingInstruction(string name, UnicodeString data, Location location, int properties) { }
        public void comment(UnicodeString content, Location location, int properties) { }
        public void append(Item item, Location location, int properties) { }
        public void append(Item item) { }
        /// <summary>
        /// No type annotations are needed. Since append is claimed, whole items may be sent here
        /// and simply dropped.
        /// </summary>
        public bool usesTypeAnnotations() => false;
        public bool handlesAppend() => true;
    }
}
