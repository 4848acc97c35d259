namespace Saxon.Hej.om
{
    using System.Collections.Generic;
    using Saxon.Ejava.lang;
    using Saxon.Ejavax.xml.transform;
    using Saxon.Hej.@event;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.s9api;
    using Saxon.Hej.tree.util;
    using Saxon.Hej.type;

    /// <summary>
    /// A node in an XML tree (XDM node). Implementations that cannot support a member throw
    /// UnsupportedOperationException from it.
    /// </summary>
    public interface NodeInfo : GNode, Source, Location
    {
        TreeInfo getTreeInfo();

        Configuration getConfiguration() => getTreeInfo().getConfiguration();

        new string getSystemId();

        /// <summary>The base URI of the node, taking xml:base into account; null if unknown.</summary>
        string getBaseURI();

        bool hasFingerprint();

        /// <summary>The fingerprint of the node name in the name pool, or -1 for an unnamed node.</summary>
        int getFingerprint();

        /// <summary>The local part of the name, or "" for an unnamed node.</summary>
        string getLocalPart();

        NamespaceUri getNamespaceUri();

        /// <summary>The lexical QName, prefix included, or "" for an unnamed node.</summary>
        string getDisplayName();

        string getPrefix();

        string getURI() => getNamespaceUri().ToString();

        StructuredQName getQName() => new StructuredQName(getPrefix(), getNamespaceUri(), getLocalPart());

        /// <summary>The type annotation of the node.</summary>
        SchemaType getSchemaType();

        /// <summary>The value of the named attribute of this element, or null.</summary>
        string getAttributeValue(NamespaceUri uri, string local);

        NodeInfo getRoot();

        bool hasChildNodes();

        /// <summary>The attributes of an element that satisfy the predicate (all if it is null); nothing for other kinds.</summary>
        SequenceIterator iterateAttributeAxis(NodePredicate predicate);

        IEnumerable<NodeInfo> children() => new Navigator.ChildrenAsIterable(this, null);

        IEnumerable<NodeInfo> children(NodePredicate filter) => new Navigator.ChildrenAsIterable(this, filter);

        /// <summary>Send the node, with its subtree, to a receiver as events; options from <see cref="CopyOptions"/>.</summary>
        void copy(Receiver @out, int copyOptions, Location locationId) => Navigator.copy(this, @out, copyOptions, locationId);

        /// <summary>The node as a source whose delivery sends a copy of it to a receiver.</summary>
        Saxon.Hej.lib.ActiveSource asActiveSource() => new NodeSource(this);

        /// <summary>The attributes of an element, empty for other kinds.</summary>
        AttributeMap attributes()
        {
            List<AttributeInfo> list = new List<AttributeInfo>();
            SequenceIterator atts = iterateAttributeAxis(null);
            for (NodeInfo att; (att = (NodeInfo)atts.next()) != null;)
            {
                list.Add(new AttributeInfo(NameOfNode.makeName(att), (SimpleType)att.getSchemaType(), att.getStringValue(), Loc.NONE, ReceiverOption.NONE));
            }
            return SmallAttributeMap.of(list);
        }

        /// <summary>Appends to the buffer an identifier that is unique to this node among all the trees in use.</summary>
        void generateId(StringBuilder buffer);

        /// <summary>The namespace declarations of this element itself (null for other kinds).</summary>
        NamespaceBinding[] getDeclaredNamespaces(NamespaceBinding[] buffer);

        /// <summary>All the in-scope namespaces of an element, or null for other kinds.</summary>
        NamespaceMap getAllNamespaces();

        /// <summary>The namespace nodes of an element that satisfy the predicate; nothing for other kinds.</summary>
        SequenceIterator iterateNamespaceAxis(NodePredicate predicate) =>
            getNodeKind() == type.Type.ELEMENT ? tree.util.NamespaceNode.makeIterator(this, predicate) : tree.iter.EmptyIterator.INSTANCE;

        bool isId() => false;

        bool isIdref() => false;

        bool isNilled() => false;

        /// <summary>True if this is the same node as the other.</summary>
        bool isSameNodeInfo(NodeInfo other) => Equals(other);

        Genre Item.getGenre() => Genre.XNODE;

        AtomicSequence Item.atomize() => getSchemaType().atomize(this);

        string SourceLocator.getPublicId() => null;

        int SourceLocator.getLineNumber() => -1;

        int SourceLocator.getColumnNumber() => -1;

        Location Location.saveLocation() => this;
    }
}
