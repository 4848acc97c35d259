namespace Saxon.Hej.@event
{
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.str;
    using Saxon.Hej.type;

    /// <summary>
    /// Base class of receivers that accept a sequence of arbitrary items (through append) as well
    /// as the events of a document or element tree.
    /// </summary>
    public abstract class SequenceReceiver : Receiver
    {
        /// <summary>
        /// This is set after an atomic value is written as text and cleared after a node. It
        /// decides whether the next atomic value is preceded by a space; open resets it.
        /// </summary>
        protected bool previousAtomic = false;
        protected PipelineConfiguration pipelineConfiguration;
        protected string systemId = null;

        public SequenceReceiver(PipelineConfiguration pipe)
        {
            pipelineConfiguration = pipe;
        }

        public virtual PipelineConfiguration getPipelineConfiguration() => pipelineConfiguration;

        public virtual void setPipelineConfiguration(PipelineConfiguration pipelineConfiguration)
        {
            this.pipelineConfiguration = pipelineConfiguration;
        }

        /// <summary>
        /// Both getters throw if no pipeline configuration has been set.
        /// </summary>
        public Configuration getConfiguration() => pipelineConfiguration.getConfiguration();

        public NamePool getNamePool() => pipelineConfiguration.getConfiguration().getNamePool();

        public virtual void setSystemId(string systemId)
        {
            this.systemId = systemId;
        }

        public virtual string getSystemId() => systemId;

        public virtual void setUnparsedEntity(string name, string systemID, string publicID)
        {
        }

        public virtual void open()
        {
            previousAtomic = false;
        }

        public abstract void append(Item item, Location locationId, int copyNamespaces);

        /// <summary>
        /// With no location and ALL_NAMESPACES, a copied node keeps all its in-scope namespaces.
        /// </summary>
        public virtual void append(Item item)
        {
            append(item, Loc.NONE, ReceiverOption.ALL_NAMESPACES);
        }

        /// <summary>Send an item as events: a node is copied (with its namespaces if copyNamespaces has
        /// ALL_NAMESPACES), an atomic value becomes text, separated by a space from an atomic value before it.</summary>
        protected void decompose(Item item, Location locationId, int copyNamespaces)
        {
            if (item is NodeInfo node)
            {
                // Type annotations are always kept; all namespaces are copied only when
                // ALL_NAMESPACES is set. For example, ALL_NAMESPACES gives TYPE_ANNOTATIONS |
                // CopyOptions.ALL_NAMESPACES.
                int options = CopyOptions.TYPE_ANNOTATIONS | (ReceiverOption.contains(copyNamespaces, ReceiverOption.ALL_NAMESPACES) ? CopyOptions.ALL_NAMESPACES : 0);
                // The copy sends its events to this receiver, so they pass through its own
                // overrides.
                node.copy(this, options, locationId);
                previousAtomic = false;
            }
            else if (item is value.AtomicValue atomic)
            {
                // Appending 1 and then 2 gives "1", " ", "2". The space carries SEPARATOR, so it
                // can be told apart from content.
                if (previousAtomic)
                {
                    characters(StringConstants.SINGLE_SPACE, locationId, ReceiverOption.SEPARATOR);
                }
                characters(atomic.getUnicodeStringValue(), locationId, ReceiverOption.NONE);
                previousAtomic = true;
            }
            else
            {
                // Any item that is neither a node nor an atomic value raises XTDE0450.
                throw new trans.XPathException("A function item cannot be written as part of a tree", "XTDE0450");
            }
        }

        public abstract void startDocument(int properties);
        public abstract void endDocument();
        public abstract void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties);
        public abstract void endElement();
        public abstract void characters(UnicodeString chars, Location locationId, int properties);
        public abstract void processingInstruction(string name, UnicodeString data, Location locationId, int properties);
        public abstract void comment(UnicodeString content, Location locationId, int properties);
        public abstract void close();

        public virtual bool usesTypeAnnotations() => false;

        public virtual bool handlesAppend() => true;
    }
}
