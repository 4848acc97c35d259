namespace Saxon.Hej.@event
{
    using System.Collections.Generic;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.str;
    using Saxon.Hej.type;

    /// <summary>
    /// An outputter that records the events it receives in a list, so that they can be replayed
    /// later, or discarded if they turn out not to be wanted.
    /// </summary>
    public class OutputterEventBuffer : Outputter
    {
        /// <summary>
        /// Events are kept in arrival order, and replay sends them back in that same order.
        /// </summary>
        private IList<OutputterEvent> buffer = new List<OutputterEvent>();
        private PipelineConfiguration pipe;
        private string systemId;

        /// <summary>Record events in this list (shared with the caller) instead of the buffer's own.</summary>
        public void setBuffer(IList<OutputterEvent> buffer)
        {
            // From here on, events are added to the caller's list and replay reads from it. Events
            // recorded earlier stay in the old list, and the caller sees every later addition.
            this.buffer = buffer;
        }

        /// <summary>Send the recorded events, in order, to an outputter.</summary>
        public void replay(Outputter @out)
        {
            // Replay leaves the list as it is, so replaying twice sends every event twice.
            foreach (OutputterEvent ev in buffer)
            {
                ev.replay(@out);
            }
        }

        /// <summary>
        /// The pipeline configuration and system ID are held only so that the getters return them.
        /// They are never recorded as events, so replay does not pass them on.
        /// </summary>
        public void setPipelineConfiguration(PipelineConfiguration pipe) => this.pipe = pipe;
        public PipelineConfiguration getPipelineConfiguration() => pipe;
        public void setSystemId(string systemId) => this.systemId = systemId;
        public string getSystemId() => systemId;
        public void open() { }
        public void close() { }
        /// <summary>
        /// Unparsed entities are not recorded, so replay never delivers them.
        /// </summary>
        public void setUnparsedEntity(string name, string systemID, string publicID) { }
        public bool usesTypeAnnotations() => true;
        public bool handlesAppend() => true;

        public void startDocument(int properties) => buffer.Add(new OutputterEvent.StartDocument(properties));
        public void endDocument() => buffer.Add(new OutputterEvent.EndDocument());

        public void startElement(NodeName elemName, SchemaType typeCode, Location location, int properties)
            => buffer.Add(new OutputterEvent.StartElement(elemName, typeCode, location, properties));

        /// <summary>
        /// The combined form is split into separate events: the start tag, one Namespace per
        /// binding, one Attribute per attribute, then StartContent. Replay therefore always uses
        /// the incremental form. Namespaces take the element's properties; attributes keep their
        /// own.
        /// </summary>
        public void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties)
        {
            buffer.Add(new OutputterEvent.StartElement(elemName, type, location, properties));
            foreach (NamespaceBinding ns in namespaces)
            {
                buffer.Add(new OutputterEvent.Namespace(ns.getPrefix(), ns.getNamespaceUri(), properties));
            }
            foreach (AttributeInfo att in attributes)
            {
                buffer.Add(new OutputterEvent.Attribute(att.getNodeName(), att.getType(), att.getValue(), att.getLocation(), att.getProperties()));
            }
            buffer.Add(new OutputterEvent.StartContent());
        }

        public void @namespace(string prefix, NamespaceUri namespaceUri, int properties)
            => buffer.Add(new OutputterEvent.Namespace(prefix, namespaceUri, properties));

        /// <summary>
        /// Each binding becomes its own Namespace event, all with the same properties.
        /// </summary>
        public void namespaces(NamespaceBindingSet bindings, int properties)
        {
            foreach (NamespaceBinding ns in bindings)
            {
                @namespace(ns.getPrefix(), ns.getNamespaceUri(), properties);
            }
        }

        public void attribute(NodeName attName, SimpleType typeCode, string value, Location location, int properties)
            => buffer.Add(new OutputterEvent.Attribute(attName, typeCode, value, location, properties));

        public void startContent() => buffer.Add(new OutputterEvent.StartContent());
        public void endElement() => buffer.Add(new OutputterEvent.EndElement());

        public void characters(UnicodeString chars, Location location, int properties)
            => buffer.Add(new OutputterEvent.Text(chars, location, properties));

        /// <summary>A consumer passing each chunk it is given to an outputter as text.</summary>
        public UniStringConsumer getStringReceiver(bool asTextNode, Location loc) => new TextRecorder(this, loc);

        internal sealed class TextRecorder : UniStringConsumer
        {
            private readonly Outputter owner;
            private readonly Location loc;

            public TextRecorder(Outputter owner, Location loc)
            {
                this.owner = owner;
                this.loc = loc;
            }

            public UniStringConsumer accept(UnicodeString chars)
            {
                owner.characters(chars, loc, ReceiverOption.NONE);
                return this;
            }
        }

        public void processingInstruction(string name, UnicodeString data, Location location, int properties)
            => buffer.Add(new OutputterEvent.ProcessingInstruction(name, data, location, properties));

        public void comment(UnicodeString content, Location location, int properties)
            => buffer.Add(new OutputterEvent.Comment(content, location, properties));

        public void append(Item item, Location location, int properties)
            => buffer.Add(new OutputterEvent.Append(item, location, properties));

        /// <summary>
        /// With no location and ALL_NAMESPACES, a node replayed from here brings its in-scope
        /// namespaces with it.
        /// </summary>
        public void append(Item item) => append(item, Loc.NONE, ReceiverOption.ALL_NAMESPACES);
    }
}
