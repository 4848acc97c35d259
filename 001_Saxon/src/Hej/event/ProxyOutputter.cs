namespace Saxon.Hej.@event
{
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.str;
    using Saxon.Hej.type;

    /// <summary>An outputter that passes every event unchanged to the next outputter; subclasses override the events they alter.</summary>
    public class ProxyOutputter : Outputter
    {
        /// <summary>
        /// The target is fixed at construction, and every call is forwarded to it.
        /// </summary>
        private readonly Outputter nextOutputter;

        public ProxyOutputter(Outputter next)
        {
            nextOutputter = next;
        }

        public Outputter getNextOutputter() => nextOutputter;

        /// <summary>
        /// Nothing is stored here. The getters read from the next outputter, so they always match
        /// it.
        /// </summary>
        public virtual void setPipelineConfiguration(PipelineConfiguration pipe) => nextOutputter.setPipelineConfiguration(pipe);
        public virtual PipelineConfiguration getPipelineConfiguration() => nextOutputter.getPipelineConfiguration();
        /// <summary>
        /// This throws if the next outputter has no pipeline configuration yet.
        /// </summary>
        public Configuration getConfiguration() => getPipelineConfiguration().getConfiguration();
        public virtual void setSystemId(string systemId) => nextOutputter.setSystemId(systemId);
        public virtual string getSystemId() => nextOutputter.getSystemId();
        public virtual void open() => nextOutputter.open();
        public virtual void close() => nextOutputter.close();
        public virtual void startDocument(int properties) => nextOutputter.startDocument(properties);
        public virtual void endDocument() => nextOutputter.endDocument();
        public virtual void setUnparsedEntity(string name, string systemID, string publicID) => nextOutputter.setUnparsedEntity(name, systemID, publicID);

        public virtual void startElement(NodeName elemName, SchemaType typeCode, Location location, int properties)
            => nextOutputter.startElement(elemName, typeCode, location, properties);

        /// <summary>
        /// The combined start tag is forwarded whole, not split into namespace and attribute
        /// events. A subclass overriding only the incremental methods will not see these.
        /// </summary>
        public virtual void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties)
            => nextOutputter.startElement(elemName, type, attributes, namespaces, location, properties);

        public virtual void @namespace(string prefix, NamespaceUri namespaceUri, int properties) => nextOutputter.@namespace(prefix, namespaceUri, properties);
        public virtual void namespaces(NamespaceBindingSet bindings, int properties) => nextOutputter.namespaces(bindings, properties);

        public virtual void attribute(NodeName attName, SimpleType typeCode, string value, Location location, int properties)
            => nextOutputter.attribute(attName, typeCode, value, location, properties);

        public virtual void startContent() => nextOutputter.startContent();
        public virtual void endElement() => nextOutputter.endElement();
        public virtual void characters(UnicodeString chars, Location location, int properties) => nextOutputter.characters(chars, location, properties);
        /// <summary>
        /// Text written through this consumer goes straight to the next outputter. It bypasses any
        /// characters override in a subclass.
        /// </summary>
        public virtual UniStringConsumer getStringReceiver(bool asTextNode, Location loc) => nextOutputter.getStringReceiver(asTextNode, loc);
        public virtual void processingInstruction(string name, UnicodeString data, Location location, int properties) => nextOutputter.processingInstruction(name, data, location, properties);
        public virtual void comment(UnicodeString content, Location location, int properties) => nextOutputter.comment(content, location, properties);
        public virtual void append(Item item, Location location, int properties) => nextOutputter.append(item, location, properties);
        /// <summary>
        /// This is forwarded directly, not through the three-argument append. A subclass overriding
        /// only that one misses these items.
        /// </summary>
        public virtual void append(Item item) => nextOutputter.append(item);
        public virtual bool usesTypeAnnotations() => nextOutputter.usesTypeAnnotations();
        public virtual bool handlesAppend() => nextOutputter.handlesAppend();
    }
}
