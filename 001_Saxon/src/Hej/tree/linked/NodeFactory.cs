namespace Saxon.Hej.tree.linked
{
    using Saxon.Hej.@event;
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.str;
    using Saxon.Hej.type;

    /// <summary>
    /// Makes the element and text nodes of a linked tree as a <see cref="LinkedTreeBuilder"/> receives
    /// them, so that a tree can be built of subclasses chosen by name (as for schema documents).
    /// </summary>
    public interface NodeFactory
    {
        /// <summary>
        /// Make an element node, initialised with the name, type, attributes, parent and sequence number
        /// given; the namespaces and location are for the factory to record.
        /// </summary>
        ElementImpl makeElementNode(NodeInfo parent, NodeName nodeName, SchemaType elementType, bool isNilled,
            AttributeMap attlist, NamespaceMap namespaces, PipelineConfiguration pipe, Location locationId, int sequenceNumber);

        /// <summary>Make a text node with the content given.</summary>
        TextImpl makeTextNode(NodeInfo parent, UnicodeString content);
    }
}
