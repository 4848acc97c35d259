namespace Saxon.Hej.query
{
    using Saxon.Ejavax.xml.transform;
    using Saxon.Hej.@event;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.om;
    using Saxon.Hej.serialize;
    using Saxon.Hej.trans;
    using Properties = Saxon.Ejava.util.Properties;
    using Type = Saxon.Hej.type.Type;

    /// <summary>Serializes nodes that a query (or an update) delivers.</summary>
    public static class QueryResult
    {
        /// <summary>Serialize a node (and its subtree) to the destination; an attribute or namespace node cannot be serialized alone (SENR0001).</summary>
        public static void serialize(NodeInfo node, Result destination, SerializationProperties props)
        {
            // This check comes before any receiver is made, so nothing reaches the destination for
            // an attribute or namespace node.
            if (node.getNodeKind() == Type.ATTRIBUTE || node.getNodeKind() == Type.NAMESPACE)
            {
                throw new XPathException("Cannot serialize a free-standing " + (node.getNodeKind() == Type.ATTRIBUTE ? "attribute" : "namespace") + " node", "SENR0001");
            }
            Configuration config = node.getConfiguration();
            Receiver r = config.getSerializerFactory().getReceiver(destination, props, config.makePipelineConfiguration());
            r.open();
            // A node that is not a document is wrapped in document start and end events, so the
            // serializer always receives a whole document. A document node supplies these events
            // itself.
            bool wrap = node.getNodeKind() != Type.DOCUMENT;
            if (wrap)
            {
                r.startDocument(ReceiverOption.NONE);
            }
            // All in-scope namespaces are copied, not only the ones the subtree uses.
            node.copy(r, CopyOptions.ALL_NAMESPACES, Loc.NONE);
            if (wrap)
            {
                r.endDocument();
            }
            r.close();
        }

        public static void serialize(NodeInfo node, Result destination, Properties props) => serialize(node, destination, new SerializationProperties(props));
    }
}
