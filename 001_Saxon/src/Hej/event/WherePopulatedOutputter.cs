namespace Saxon.Hej.@event
{
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.ma.arrays;
    using Saxon.Hej.ma.map;
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.str;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// The push form of xsl:where-populated: top-level items deemed empty are dropped. The start of a
    /// top-level document or element (with its namespaces and attributes) is held back until its first
    /// child arrives, and dropped if none does.
    /// </summary>
    public class WherePopulatedOutputter : ProxyOutputter
    {
        private int level;
        private OutputterEventBuffer pending;

        public WherePopulatedOutputter(Outputter next) : base(next)
        {
        }

        /// <summary>
        /// True for an item xsl:where-populated drops: a document or element node without children, another
        /// node or an atomic value whose string value is zero-length, an empty map or array.
        /// </summary>
        public static bool isDeemedEmpty(Item item) => item switch
        {
            NodeInfo n => n.getNodeKind() == Type.DOCUMENT || n.getNodeKind() == Type.ELEMENT
                ? !n.hasChildNodes() : n.getUnicodeStringValue().length() == 0,
            AtomicValue a => a.getUnicodeStringValue().length() == 0,
            MapItem m => m.isEmpty(),
            ArrayItem a => a.isEmpty(),
            _ => false
        };

        /// <summary>Send on the start of the held-back document or element, which now has a child.</summary>
        private void release()
        {
            pending?.replay(getNextOutputter());
            pending = null;
        }

        private bool holding() => pending != null && level == 1;

        /// <summary>Where an event inside a start tag goes: to the held-back start, if there is one.</summary>
        private Outputter target() => holding() ? pending : getNextOutputter();

        /// <summary>The start of a document or element: a top-level one is held back until its first child.</summary>
        private void start(System.Action<Outputter> send)
        {
            if (level++ == 0)
            {
                pending = new OutputterEventBuffer();
                send(pending);
            }
            else
            {
                release();
                send(getNextOutputter());
            }
        }

        public override void startDocument(int properties) => start(o => o.startDocument(properties));

        public override void endDocument()
        {
            endContainer(base.endDocument);
        }

        public override void startElement(NodeName elemName, SchemaType typeCode, Location location, int properties) => start(o => o.startElement(elemName, typeCode, location, properties));

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties) => start(o => o.startElement(elemName, type, attributes, namespaces, location, properties));

        public override void endElement()
        {
            endContainer(base.endElement);
        }

        /// <summary>The end of a document or element: a top-level one still held back had no children and is dropped.</summary>
        private void endContainer(System.Action end)
        {
            if (--level == 0 && pending != null)
            {
                pending = null;
            }
            else
            {
                end();
            }
        }

        public override void @namespace(string prefix, NamespaceUri namespaceUri, int properties) => target().@namespace(prefix, namespaceUri, properties);

        public override void namespaces(NamespaceBindingSet bindings, int properties) => target().namespaces(bindings, properties);

        public override void attribute(NodeName attName, SimpleType typeCode, string value, Location location, int properties)
        {
            if (holding())
            {
                pending.attribute(attName, typeCode, value, location, properties);
            }
            else if (level > 0 || value.Length > 0)
            {
                base.attribute(attName, typeCode, value, location, properties);
            }
        }

        public override void startContent() => target().startContent();

        public override void characters(UnicodeString chars, Location location, int properties)
        {
            if (chars.length() > 0)
            {
                release();
                base.characters(chars, location, properties);
            }
        }

        public override UniStringConsumer getStringReceiver(bool asTextNode, Location loc) => new OutputterEventBuffer.TextRecorder(this, loc);

        public override void processingInstruction(string name, UnicodeString data, Location location, int properties)
        {
            if (level > 0 || data.length() > 0)
            {
                release();
                base.processingInstruction(name, data, location, properties);
            }
        }

        public override void comment(UnicodeString content, Location location, int properties)
        {
            if (level > 0 || content.length() > 0)
            {
                release();
                base.comment(content, location, properties);
            }
        }

        public override void append(Item item, Location location, int properties)
        {
            if (level == 0)
            {
                if (!isDeemedEmpty(item))
                {
                    base.append(item, location, properties);
                }
            }
            else if (holding() && item is NodeInfo n && (n.getNodeKind() == Type.ATTRIBUTE || n.getNodeKind() == Type.NAMESPACE))
            {
                pending.append(item, location, properties);
            }
            else
            {
                release();
                base.append(item, location, properties);
            }
        }

        public override void append(Item item)
        {
            append(item, Loc.NONE, ReceiverOption.ALL_NAMESPACES);
        }
    }
}
