namespace Saxon.Hej.serialize
{
    using System.IO;
    using System.Linq;
    using Saxon.Ejava.util;
    using Saxon.Ejavax.xml.transform.stream;
    using Saxon.Hej.@event;
    using Saxon.Hej.ma.arrays;
    using Saxon.Hej.ma.map;
    using Saxon.Hej.om;
    using Saxon.Hej.query;
    using Saxon.Hej.s9api;
    using Saxon.Hej.str;
    using Saxon.Hej.tree.tiny;
    using Saxon.Hej.type;
    using Saxon.Hej.value;
    using Type = Saxon.Hej.type.Type;

    /// <summary>
    /// The adaptive output method (Serialization 3.1, section 11): each item appended is written in a
    /// form like an XPath expression for it, items separated by the item-separator (a newline by default).
    /// Events sent instead of items build a document, written as one item. Base of the json method.
    /// </summary>
    public class AdaptiveEmitter : Emitter
    {
        private Builder tree;
        protected int itemCount;

        /// <summary>
        /// A pending document built from events is written first, so it keeps its place in the
        /// output ahead of this item.
        /// </summary>
        public override void append(Item item, Location locationId, int copyNamespaces)
        {
            flushTree();
            writeItem(item);
        }

        /// <summary>Write one top-level item.</summary>
        protected virtual void writeItem(Item item)
        {
            // The separator goes before every item except the first. itemCount also counts
            // documents built from events.
            if (itemCount++ > 0)
            {
                writer.write(outputProperties.getProperty("item-separator") ?? "\n");
            }
            writer.write(adaptive(item));
        }

        /// <summary>
        /// A single item is written bare. Any other length is parenthesized and comma-separated, so
        /// the empty sequence gives "()" and (1,2) gives "(1,2)".
        /// </summary>
        private string adaptive(GroundedValue value) =>
            value.getLength() == 1 ? adaptive(value.head()) : "(" + string.Join(",", value.asIterable().Select(adaptive)) + ")";

        private string adaptive(Item item)
        {
            switch (item)
            {
                case MapItem map:
                    // Keys are single atomic items. Values are sequences and go through the
                    // sequence overload.
                    return "map{" + string.Join(",", map.keyValuePairs().Select(p => adaptive(p.key) + ":" + adaptive(p.value))) + "}";
                case ArrayItem array:
                    return "[" + string.Join(",", array.members().Select(adaptive)) + "]";
                case FunctionItem f:
                    return (f.getFunctionName()?.getEQName() ?? "(anonymous-function)") + "#" + f.getArity();
                // This case must come before the general node case, because attributes and
                // namespaces are written as name="value" rather than serialized.
                case NodeInfo n when n.getNodeKind() == Type.ATTRIBUTE || n.getNodeKind() == Type.NAMESPACE:
                    // A namespace node with an empty local part is the default namespace, and is
                    // written as xmlns.
                    string name = n.getNodeKind() == Type.ATTRIBUTE ? n.getDisplayName() : n.getLocalPart() == "" ? "xmlns" : "xmlns:" + n.getLocalPart();
                    return name + "=\"" + n.getStringValue().Replace("&", "&amp;").Replace("<", "&lt;").Replace("\"", "&quot;") + "\"";
                case NodeInfo n:
                    return serializeNode(n);
                case StringValue s:
                    return quote(s);
                case BooleanValue b:
                    return b.getBooleanValue() ? "true()" : "false()";
                case DecimalValue d:
                    return d.getStringValue();
                // NaN and infinities skip this case and reach the default, which gives for example
                // xs:double("NaN").
                case DoubleValue d when !d.isNaN() && !double.IsInfinity(d.getDoubleValue()):
                    // The exponent marker is lower-cased, so a canonical 1.0E3 is written 1.0e3.
                    return d.getCanonicalLexicalRepresentation().ToString().Replace('E', 'e');
                case QNameValue q:
                    return q.getStructuredQName().getEQName();
                default:
                    // Every item not matched above is taken to be atomic. A type outside the
                    // schema namespace is written as an EQName.
                    StructuredQName type = ((AtomicValue)item).getItemType().getTypeName();
                    return (type.hasURI(NamespaceUri.SCHEMA) ? "xs:" + type.getLocalPart() : type.getEQName()) + "(" + quote(item) + ")";
            }
        }

        /// <summary>
        /// Inner quotes are doubled as in an XPath string literal, so a"b becomes "a""b".
        /// </summary>
        private static string quote(Item item) => "\"" + item.getStringValue().Replace("\"", "\"\"") + "\"";

        /// <summary>A node serialized by the method given by json-node-output-method (xml by default), without XML declaration unless asked for.</summary>
        protected string serializeNode(NodeInfo node)
        {
            Properties p = new Properties();
            // Every property, such as encoding and indent, is copied before the method is
            // overridden.
            p.putAll(outputProperties);
            p.setProperty(SaxonOutputKeys.METHOD, outputProperties.getProperty("json-node-output-method") ?? "xml");
            p.setProperty("omit-xml-declaration", outputProperties.getProperty("omit-xml-declaration") ?? "yes");
            StringWriter sw = new StringWriter();
            QueryResult.serialize(node, new StreamResult(sw), p);
            return sw.ToString();
        }

        private Builder events()
        {
            if (tree == null)
            {
                tree = new TinyBuilder(getConfiguration().makePipelineConfiguration());
                tree.open();
                tree.startDocument(ReceiverOption.NONE);
            }
            return tree;
        }

        private void flushTree()
        {
            if (tree != null)
            {
                // The field is cleared before the document is closed and written, so later events
                // always start a fresh tree.
                Builder b = tree;
                tree = null;
                b.endDocument();
                b.close();
                writeItem(b.getCurrentRoot());
            }
        }

        /// <summary>
        /// This only opens the tree. endDocument leaves it open, so consecutive event streams build
        /// one document until an item is appended or the emitter closes.
        /// </summary>
        public override void startDocument(int properties) => events();

        public override void endDocument()
        {
        }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties) =>
            events().startElement(elemName, type, attributes, namespaces, location, properties);

        /// <summary>
        /// Precondition: a matching startElement has already opened the tree.
        /// </summary>
        public override void endElement() => tree.endElement();

        public override void characters(UnicodeString chars, Location locationId, int properties) => events().characters(chars, locationId, properties);

        public override void processingInstruction(string name, UnicodeString data, Location locationId, int properties) =>
            events().processingInstruction(name, data, locationId, properties);

        public override void comment(UnicodeString content, Location locationId, int properties) => events().comment(content, locationId, properties);

        public override void close()
        {
            // Any pending document is written before endOutput, so a subclass's trailer comes
            // after all items.
            flushTree();
            endOutput();
            base.close();
        }

        /// <summary>Called once all items are written.</summary>
        protected virtual void endOutput()
        {
        }
    }
}
