namespace Saxon.Hej.om
{
    using Saxon.Ejava.lang;
    using Saxon.Ejavax.xml.transform;
    using Saxon.Hej.s9api;
    using Saxon.Hej.type;

    /// <summary>
    /// A node in an XML tree (XDM node). Implementations that cannot support a member throw
    /// UnsupportedOperationException from it.
    /// </summary>
    public interface NodeInfo : GNode, Source, Location
    {
        TreeInfo getTreeInfo();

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

        /// <summary>Appends to the buffer an identifier that is unique to this node among all the trees in use.</summary>
        void generateId(StringBuilder buffer);

        /// <summary>The namespace declarations of this element itself (null for other kinds).</summary>
        NamespaceBinding[] getDeclaredNamespaces(NamespaceBinding[] buffer);

        /// <summary>All the in-scope namespaces of an element, or null for other kinds.</summary>
        NamespaceMap getAllNamespaces();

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
