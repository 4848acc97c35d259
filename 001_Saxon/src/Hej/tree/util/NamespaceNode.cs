namespace Saxon.Hej.tree.util
{
    using System.Collections.Generic;
    using Saxon.Ejava.lang;
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.tree.iter;
    using Saxon.Hej.type;

    /// <summary>
    /// A namespace node: one in-scope namespace of an element, made on demand when the namespace axis is
    /// used. Its name is the prefix and its string value the URI; it follows its element and precedes the
    /// element's attributes and children.
    /// </summary>
    public sealed class NamespaceNode : NodeInfo
    {
        private readonly NodeInfo element;
        private readonly string prefix;
        private readonly NamespaceUri uri;
        private readonly int position;

        public NamespaceNode(NodeInfo element, string prefix, NamespaceUri uri, int position)
        {
            this.element = element;
            this.prefix = prefix;
            this.uri = uri;
            this.position = position;
        }

        /// <summary>The namespace nodes of an element (the xml namespace first) that satisfy the predicate.</summary>
        public static SequenceIterator makeIterator(NodeInfo element, NodePredicate predicate)
        {
            List<NodeInfo> nodes = new List<NodeInfo> { new NamespaceNode(element, "xml", NamespaceUri.XML, 0) };
            foreach (NamespaceBinding b in element.getAllNamespaces())
            {
                if (!b.getNamespaceUri().isEmpty() && b.getPrefix() != "xml")
                {
                    nodes.Add(new NamespaceNode(element, b.getPrefix(), b.getNamespaceUri(), nodes.Count));
                }
            }
            return Navigator.filter(new ListIterator.Of<NodeInfo>(nodes), predicate);
        }

        public TreeInfo getTreeInfo() => element.getTreeInfo();

        public int getNodeKind() => Type.NAMESPACE;

        public GNode getParent() => element;

        public NodeInfo getRoot() => element.getRoot();

        public SchemaType getSchemaType() => BuiltInAtomicType.STRING;

        public UnicodeString getUnicodeStringValue() => uri.toUnicodeString();

        public string getSystemId() => element.getSystemId();

        /// <summary>The system identifier is that of the element's tree.</summary>
        public void setSystemId(string systemId)
        {
            element.setSystemId(systemId);
        }

        public string getBaseURI() => null;

        public bool hasFingerprint() => false;

        public int getFingerprint() => -1;

        public string getLocalPart() => prefix;

        public NamespaceUri getNamespaceUri() => NamespaceUri.NULL;

        public string getPrefix() => "";

        public string getDisplayName() => prefix;

        public string getAttributeValue(NamespaceUri uri, string local) => null;

        public bool hasChildNodes() => false;

        /// <summary>After its element and before everything the element contains; among its siblings, in the order they were made.</summary>
        public int compareOrder(GNode other)
        {
            if (other is NamespaceNode n && n.element.Equals(element))
            {
                return position.CompareTo(n.position);
            }
            int c = element.compareOrder(other is NamespaceNode m ? m.element : other);
            return c == 0 ? 1 : c < 0 && other is NamespaceNode ? c : c < 0 ? -1 : 1;
        }

        public void generateId(StringBuilder buffer)
        {
            element.generateId(buffer);
            buffer.append("n" + position);
        }

        public NamespaceBinding[] getDeclaredNamespaces(NamespaceBinding[] buffer) => null;

        public NamespaceMap getAllNamespaces() => null;

        public SequenceIterator iterateAttributeAxis(NodePredicate predicate) => EmptyIterator.INSTANCE;

        public SequenceIterator iterateChildAxis(NodePredicate predicate) => EmptyIterator.INSTANCE;

        public SequenceIterator iterateDescendantAxis(NodePredicate predicate) => EmptyIterator.INSTANCE;

        public SequenceIterator iterateFollowingSiblingAxis(NodePredicate predicate) => EmptyIterator.INSTANCE;

        public SequenceIterator iteratePrecedingSiblingAxis(NodePredicate predicate) => EmptyIterator.INSTANCE;

        /// <summary>The element's descendants, then the nodes following the element.</summary>
        public SequenceIterator iterateFollowingAxis(NodePredicate predicate)
        {
            List<Item> nodes = new List<Item>(SequenceTool.toGroundedValue(element.iterateDescendantAxis(predicate)).asIterable());
            nodes.AddRange(SequenceTool.toGroundedValue(element.iterateFollowingAxis(predicate)).asIterable());
            return new ListIterator.Of<Item>(nodes);
        }

        public SequenceIterator iteratePrecedingAxis(NodePredicate predicate) => element.iteratePrecedingAxis(predicate);

        public override bool Equals(object obj) => obj is NamespaceNode n && n.element.Equals(element) && n.prefix == prefix;

        public override int GetHashCode() => element.GetHashCode() ^ prefix.GetHashCode();
    }
}
