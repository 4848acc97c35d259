namespace Saxon.Hej.tree.tiny
{
    using Saxon.Hej.@event;
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.str;
    using Saxon.Hej.type;

    /// <summary>The builder monitor of a tiny tree: it notes the number of the node built for the marked event.</summary>
    public class TinyBuilderMonitor : BuilderMonitor
    {
        private readonly TinyBuilder builder;
        private int markedKind = -1;
        private int markedNode = -1;

        public TinyBuilderMonitor(TinyBuilder builder) : base(builder)
        {
            this.builder = builder;
        }

        public override void markNextNode(int nodeKind)
        {
            markedKind = nodeKind;
        }

        public override NodeInfo getMarkedNode() => markedNode < 0 ? null : builder.getTree().getNode(markedNode);

        /// <summary>Passes the event on, noting the node it builds if it is of the marked kind (a text node may extend the one before).</summary>
        private void note(int kind, System.Action send)
        {
            if (kind != markedKind)
            {
                send();
                return;
            }
            markedKind = -1;
            int before = builder.getTree().getNumberOfNodes();
            send();
            markedNode = builder.getTree().getNumberOfNodes() > before ? before : before - 1;
        }

        public override void startDocument(int properties) => note(Type.DOCUMENT, () => base.startDocument(properties));

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties) =>
            note(Type.ELEMENT, () => base.startElement(elemName, type, attributes, namespaces, location, properties));

        public override void characters(UnicodeString chars, Location location, int properties) => note(Type.TEXT, () => base.characters(chars, location, properties));

        public override void comment(UnicodeString content, Location location, int properties) => note(Type.COMMENT, () => base.comment(content, location, properties));

        public override void processingInstruction(string name, UnicodeString data, Location location, int properties) =>
            note(Type.PROCESSING_INSTRUCTION, () => base.processingInstruction(name, data, location, properties));
    }
}
