namespace Saxon.Hej.@event
{
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.str;
    using Saxon.Hej.type;

    /// <summary>
    /// Base class of the receivers that build a tree from the events they are given; the root of
    /// the tree built is available from getCurrentRoot().
    /// </summary>
    public abstract class Builder : Receiver
    {
        protected PipelineConfiguration pipe;
        protected Configuration config;
        protected NamePool namePool;
        protected string systemId;
        protected string baseURI;
        protected NodeInfo currentRoot;
        protected bool lineNumbering = false;
        protected bool started = false;
        protected bool timing = false;
        protected bool open_ = false;
        /// <summary>
        /// Durability, pipe, config and namePool are not touched by reset(), so they carry over
        /// when the builder is reused.
        /// </summary>
        protected Durability durability = Durability.LASTING;

        protected Builder()
        {
        }

        protected Builder(PipelineConfiguration pipe)
        {
            setPipelineConfiguration(pipe);
        }

        public virtual void setPipelineConfiguration(PipelineConfiguration pipe)
        {
            // The pipeline must not be null: its configuration is read straight away.
            this.pipe = pipe;
            config = pipe.getConfiguration();
            // This is an OR, so line numbering turned on by setLineNumbering before the pipeline
            // is set stays on; the configuration can only add it, never turn it off.
            lineNumbering = lineNumbering || config.getBooleanProperty(Feature<bool>.LINE_NUMBERING);
            namePool = config.getNamePool();
        }

        public PipelineConfiguration getPipelineConfiguration() => pipe;

        public Configuration getConfiguration() => config;

        /// <summary>Null unless the tree model can report the node built for a marked event.</summary>
        public virtual BuilderMonitor getBuilderMonitor() => null;

        public virtual void setSystemId(string systemId)
        {
            this.systemId = systemId;
        }

        public virtual string getSystemId() => systemId;

        public virtual void setBaseURI(string baseURI)
        {
            this.baseURI = baseURI;
        }

        public virtual string getBaseURI() => baseURI;

        public virtual void setLineNumbering(bool lineNumbering)
        {
            this.lineNumbering = lineNumbering;
        }

        public void setTiming(bool on)
        {
            timing = on;
        }

        public bool isTiming() => timing;

        public void setDurability(Durability durability)
        {
            this.durability = durability;
        }

        public Durability getDurability() => durability;

        public virtual void open()
        {
            open_ = true;
        }

        public virtual void close()
        {
            open_ = false;
        }

        public abstract void startDocument(int properties);
        public abstract void endDocument();
        public abstract void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties);
        public abstract void endElement();
        public abstract void characters(UnicodeString chars, Location location, int properties);
        public abstract void processingInstruction(string name, UnicodeString data, Location location, int properties);
        public abstract void comment(UnicodeString content, Location location, int properties);

        public virtual void setUnparsedEntity(string name, string systemID, string publicID)
        {
        }

        public abstract void append(Item item, Location location, int properties);

        public void append(Item item)
        {
            // With no location given, the item is appended with ALL_NAMESPACES.
            append(item, Loc.NONE, ReceiverOption.ALL_NAMESPACES);
        }

        public virtual bool usesTypeAnnotations() => true;

        public virtual bool handlesAppend() => false;

        /// <summary>The root node of the tree built, or being built.</summary>
        public virtual NodeInfo getCurrentRoot() => currentRoot;

        /// <summary>Discard the tree built, so that the builder can be used for another document.</summary>
        public virtual void reset()
        {
            // Only per-document state is cleared. Line numbering goes back to false and is only
            // turned on again by setLineNumbering or by a later setPipelineConfiguration.
            systemId = null;
            baseURI = null;
            currentRoot = null;
            lineNumbering = false;
            started = false;
            timing = false;
            open_ = false;
        }
    }
}
