namespace Saxon.Hej.tree.util
{
    using Saxon.Ejava.lang;
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.tree.iter;
    using Saxon.Hej.type;

    /// <summary>
    /// A node of any kind that has no parent and no children or attributes: it holds only a kind,
    /// a name, a string value and a type annotation. Each orphan is the root of its own tree.
    /// </summary>
    public sealed class Orphan : NodeInfo
    {
        /// <summary>
        /// The kind is 0 until setNodeKind is called.
        /// </summary>
        private short kind;
        private NodeName nodeName;
        private UnicodeString stringValue = EmptyUnicodeString.getInstance();
        private SchemaType typeAnnotation;
        private readonly GenericTreeInfo treeInfo;

        public Orphan(Configuration config)
        {
            treeInfo = new GenericTreeInfo(config);
            // The orphan is the only node of its tree, so it is also that tree's root.
            treeInfo.setRootNode(this);
        }

        public TreeInfo getTreeInfo() => treeInfo;

        public void setNodeKind(short kind)
        {
            this.kind = kind;
        }

        public void setNodeName(NodeName nodeName)
        {
            this.nodeName = nodeName;
        }

        public void setStringValue(UnicodeString stringValue)
        {
            this.stringValue = stringValue;
        }

        /// <summary>Set the type annotation; null means the default for the node kind.</summary>
        public void setTypeAnnotation(SchemaType typeAnnotation)
        {
            this.typeAnnotation = typeAnnotation;
        }

        public int getNodeKind() => kind;

        public SchemaType getSchemaType()
        {
            // An explicit annotation wins. Otherwise documents and elements are untyped,
            // attributes and text are untypedAtomic, and every other kind is a string.
            if (typeAnnotation != null)
            {
                return typeAnnotation;
            }
            switch (kind)
            {
                case Type.DOCUMENT:
                case Type.ELEMENT:
                    return Untyped.INSTANCE;
                case Type.ATTRIBUTE:
                case Type.TEXT:
                    return BuiltInAtomicType.UNTYPED_ATOMIC;
                default:
                    return BuiltInAtomicType.STRING;
            }
        }

        public UnicodeString getUnicodeStringValue() => stringValue;

        public string getSystemId() => treeInfo.getSystemId();

        public void setSystemId(string systemId)
        {
            treeInfo.setSystemId(systemId);
        }

        /// <summary>
        /// No base URI is held separately, so the system id serves as the base URI.
        /// </summary>
        public string getBaseURI() => getSystemId();

        public bool hasFingerprint() => nodeName != null && nodeName.hasFingerprint();

        public int getFingerprint() => nodeName != null && nodeName.hasFingerprint() ? nodeName.getFingerprint() : -1;

        public string getLocalPart() => nodeName == null ? "" : nodeName.getLocalPart();

        public NamespaceUri getNamespaceUri() => nodeName == null ? NamespaceUri.NULL : nodeName.getNamespaceUri();

        public string getPrefix() => nodeName == null ? "" : nodeName.getPrefix();

        public string getDisplayName() => nodeName == null ? "" : nodeName.getDisplayName();

        public string getAttributeValue(NamespaceUri uri, string local) => null;

        public NodeInfo getRoot() => this;

        public GNode getParent() => null;

        public bool hasChildNodes() => false;

        /// <summary>
        /// An xml:id attribute counts as an ID whatever its type annotation.
        /// </summary>
        public bool isId() =>
            kind == Type.ATTRIBUTE && (getSchemaType().isIdType()
                || getLocalPart() == "id" && getNamespaceUri().Equals(NamespaceUri.XML));

        public bool isIdref() => kind == Type.ATTRIBUTE && getSchemaType().isIdRefType();

        public int compareOrder(GNode other)
        {
            // Each orphan has its own tree, so the order comes only from document numbers, and an
            // orphan compared with itself gives 0.
            if (other is NodeInfo n)
            {
                return treeInfo.getDocumentNumber().CompareTo(n.getTreeInfo().getDocumentNumber());
            }
            throw new IllegalArgumentException("Cannot compare the document order of an XML node with a node of another kind");
        }

        public void generateId(StringBuilder buffer)
        {
            // There is one node per tree, so the document number alone is the id, for example
            // "Q12".
            buffer.append("Q" + treeInfo.getDocumentNumber());
        }

        public NamespaceBinding[] getDeclaredNamespaces(NamespaceBinding[] buffer) => null;

        /// <summary>For an element, just the binding its own name needs; null for other kinds.</summary>
        public NamespaceMap getAllNamespaces() =>
            kind != Type.ELEMENT ? null : getNamespaceUri().isEmpty() ? NamespaceMap.emptyMap() : NamespaceMap.of(getPrefix(), getNamespaceUri());

        public SequenceIterator iterateAttributeAxis(NodePredicate predicate) => EmptyIterator.INSTANCE;

        public SequenceIterator iterateChildAxis(NodePredicate predicate) => EmptyIterator.INSTANCE;

        public SequenceIterator iterateDescendantAxis(NodePredicate predicate) => EmptyIterator.INSTANCE;

        public SequenceIterator iterateFollowingAxis(NodePredicate predicate) => EmptyIterator.INSTANCE;

        public SequenceIterator iterateFollowingSiblingAxis(NodePredicate predicate) => EmptyIterator.INSTANCE;

        public SequenceIterator iteratePrecedingAxis(NodePredicate predicate) => EmptyIterator.INSTANCE;

        public SequenceIterator iteratePrecedingSiblingAxis(NodePredicate predicate) => EmptyIterator.INSTANCE;

        public override string ToString()
        {
            StringBuilder id = new StringBuilder();
            generateId(id);
            return id.ToString();
        }
    }
}
