namespace Saxon.Hej.@event
{
    using Saxon.Ejavax.xml.transform;
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.str;
    using Saxon.Hej.type;

    /// <summary>
    /// A receiver of push events describing a document or a sequence of items: the stages of an
    /// event pipeline (filters, validators, serializers, tree builders) all implement it.
    /// </summary>
    public interface Receiver : Result
    {
        void setPipelineConfiguration(PipelineConfiguration pipe);

        PipelineConfiguration getPipelineConfiguration();

        /// <summary>Start of the event stream.</summary>
        void open();

        void startDocument(int properties);

        void endDocument();

        void setUnparsedEntity(string name, string systemID, string publicID);

        void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces,
            Location location, int properties);

        void endElement();

        void characters(UnicodeString chars, Location location, int properties);

        void processingInstruction(string name, UnicodeString data, Location location, int properties);

        void comment(UnicodeString content, Location location, int properties);

        /// <summary>Append an arbitrary item (node, atomic value or function) to the output.</summary>
        void append(Item item, Location location, int properties);

        void append(Item item);

        /// <summary>End of the event stream.</summary>
        void close();

        /// <summary>True if this receiver wants type annotations rather than having them stripped.</summary>
        bool usesTypeAnnotations();

        /// <summary>True if this receiver accepts append() of items other than by decomposing them.</summary>
        bool handlesAppend();
    }
}
