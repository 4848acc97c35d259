namespace Saxon.Hej.pull
{
    using Saxon.Hej.@event;
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.str;

    /// <summary>
    /// A source of document events that the consumer pulls one at a time. The accessors describe
    /// the event last returned by <see cref="next"/>.
    /// </summary>
    public interface PullProvider
    {
        void setPipelineConfiguration(PipelineConfiguration pipe);

        PipelineConfiguration getPipelineConfiguration();

        /// <summary>
        /// Advance to the next event. An empty element gives START_ELEMENT then END_ELEMENT; after
        /// END_DOCUMENT every call gives END_OF_INPUT.
        /// </summary>
        PullEvent next();

        /// <summary>The name of the element (START_ELEMENT) or the target of the processing instruction.</summary>
        NodeName getNodeName();

        /// <summary>The attributes of the element at START_ELEMENT.</summary>
        AttributeMap getAttributes();

        /// <summary>The namespaces declared (or undeclared, with an empty URI) on the element at START_ELEMENT.</summary>
        NamespaceBinding[] getNamespaceDeclarations();

        /// <summary>The content of a TEXT, COMMENT or PROCESSING_INSTRUCTION event.</summary>
        UnicodeString getStringValue();

        /// <summary>Where in the source the current event comes from.</summary>
        Location getSourceLocator();

        /// <summary>Release the input; no more events are read.</summary>
        void close();
    }
}
