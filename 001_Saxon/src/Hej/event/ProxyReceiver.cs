namespace Saxon.Hej.@event
{
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.str;
    using Saxon.Hej.type;

    /// <summary>
    /// A filter in a push pipeline: by default it passes every event unchanged to the next
    /// receiver; subclasses override the events they want to alter.
    /// </summary>
    public class ProxyReceiver : SequenceReceiver
    {
        /// <summary>
        /// The next receiver can be replaced through setUnderlyingReceiver.
        /// </summary>
        protected Receiver nextReceiver;

        /// <summary>
        /// The pipeline configuration is taken from nextReceiver, which must therefore be non-null.
        /// </summary>
        public ProxyReceiver(Receiver nextReceiver) : base(nextReceiver.getPipelineConfiguration())
        {
            // This virtual call reaches a subclass override before the subclass constructor body
            // has run.
            setUnderlyingReceiver(nextReceiver);
        }

        /// <summary>
        /// Only the reference changes. The new receiver is not given this proxy's pipeline
        /// configuration or system ID.
        /// </summary>
        public virtual void setUnderlyingReceiver(Receiver receiver)
        {
            nextReceiver = receiver;
        }

        public Receiver getNextReceiver() => nextReceiver;

        /// <summary>Take the serialization parameters that govern this filter; a plain proxy has none.</summary>
        public virtual void setOutputProperties(Saxon.Ejava.util.Properties details)
        {
        }

        /// <summary>
        /// String != compares values, so a repeat of the current ID is not forwarded. A change to
        /// null is forwarded.
        /// </summary>
        public override void setSystemId(string systemId)
        {
            if (systemId != this.systemId)
            {
                this.systemId = systemId;
                nextReceiver.setSystemId(systemId);
            }
        }

        public override void setPipelineConfiguration(PipelineConfiguration pipe)
        {
            if (pipelineConfiguration != pipe)
            {
                pipelineConfiguration = pipe;
                // The configuration is passed on only if the next receiver lacks it. A chain of
                // proxies sharing one configuration thus sets it once per link.
                if (nextReceiver.getPipelineConfiguration() != pipe)
                {
                    nextReceiver.setPipelineConfiguration(pipe);
                }
            }
        }

        public override void open()
        {
            nextReceiver.open();
        }

        public override void close()
        {
            nextReceiver.close();
        }

        public override void startDocument(int properties)
        {
            nextReceiver.startDocument(properties);
        }

        public override void endDocument()
        {
            nextReceiver.endDocument();
        }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties)
        {
            nextReceiver.startElement(elemName, type, attributes, namespaces, location, properties);
        }

        public override void endElement()
        {
            nextReceiver.endElement();
        }

        public override void characters(UnicodeString chars, Location locationId, int properties)
        {
            nextReceiver.characters(chars, locationId, properties);
        }

        public override void processingInstruction(string target, UnicodeString data, Location locationId, int properties)
        {
            nextReceiver.processingInstruction(target, data, locationId, properties);
        }

        public override void comment(UnicodeString chars, Location locationId, int properties)
        {
            nextReceiver.comment(chars, locationId, properties);
        }

        public override void setUnparsedEntity(string name, string systemID, string publicID)
        {
            nextReceiver.setUnparsedEntity(name, systemID, publicID);
        }

        public override void append(Item item, Location locationId, int copyNamespaces)
        {
            nextReceiver.append(item, locationId, copyNamespaces);
        }

        /// <summary>
        /// Both answers come from the next receiver, so the proxy reports the capabilities of the
        /// rest of the chain.
        /// </summary>
        public override bool usesTypeAnnotations() => nextReceiver.usesTypeAnnotations();

        public override bool handlesAppend() => nextReceiver.handlesAppend();
    }
}
