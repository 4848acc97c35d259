namespace Saxon.Hej.tree.wrapper
{
    using Saxon.Ejava.lang;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.type;

    /// <summary>
    /// A virtual copy of a node: its subtree seen as if it had been copied. The nodes have a new identity (a tree of
    /// their own, after all earlier trees in document order) and the copied node has no parent; names, values, type
    /// annotations and namespaces are those of the original nodes.
    /// </summary>
    public class VirtualCopy : AbstractNodeWrapper, NodeInfo
    {
        private readonly NodeInfo original;
        private readonly NodeInfo root;
        private VirtualCopy parent;

        protected VirtualCopy(NodeInfo original, NodeInfo root, VirtualCopy parent, TreeInfo tree)
        {
            this.original = original;
            this.root = root;
            this.parent = parent;
            treeInfo = tree;
        }

        /// <summary>A virtual copy of the node (and its subtree), as the root of a tree of its own.</summary>
        public static VirtualCopy makeVirtualCopy(NodeInfo original)
        {
            GenericTreeInfo tree = new GenericTreeInfo(original.getConfiguration());
            VirtualCopy copy = new VirtualCopy(original, original, null, tree);
            tree.setRootNode(copy);
            tree.setSystemId(original.getSystemId());
            return copy;
        }

        /// <summary>
        /// Every wrapped node shares the root and the tree, so parent navigation stops at the same
        /// node throughout.
        /// </summary>
        private VirtualCopy wrap(NodeInfo node, VirtualCopy parent) => new VirtualCopy(node, root, parent, treeInfo);

        private SequenceIterator wrapAll(SequenceIterator nodes, VirtualCopy parent) =>
            new ItemMappingIterator(nodes, ItemMapper.of(n => wrap((NodeInfo)n, parent)));

        public override object getUnderlyingNode() => original;

        public override int getNodeKind() => original.getNodeKind();

        /// <summary>
        /// The copy of the root node has no parent even when the original has one. For any other
        /// node, the parent is wrapped on the first call and kept.
        /// </summary>
        public override GNode getParent() => original.isSameNodeInfo(root) ? null : parent ??= wrap((NodeInfo)original.getParent(), null);

        /// <summary>
        /// Inside one virtual tree, order follows the original nodes. Nodes of different trees are
        /// ordered by document number alone.
        /// </summary>
        public override int compareOrder(GNode other) => other is VirtualCopy v && v.treeInfo == treeInfo
            ? original.compareOrder(v.original) : treeInfo.getDocumentNumber().CompareTo(((NodeInfo)other).getTreeInfo().getDocumentNumber());

        /// <summary>
        /// Equal only within the same virtual tree. The hash leaves the tree out, so copies of one
        /// node in different trees share a hash but stay unequal.
        /// </summary>
        public override bool Equals(object other) => other is VirtualCopy v && v.treeInfo == treeInfo && v.original.isSameNodeInfo(original);

        public override int GetHashCode() => original.GetHashCode();

        public override string getStringValue() => original.getStringValue();

        public override string getLocalPart() => original.getLocalPart();

        public override NamespaceUri getNamespaceUri() => original.getNamespaceUri();

        public override string getPrefix() => original.getPrefix();

        public override string getBaseURI() => original.getBaseURI();

        public override SchemaType getSchemaType() => original.getSchemaType();

        public bool isId() => original.isId();

        public bool isIdref() => original.isIdref();

        public bool isNilled() => original.isNilled();

        public override string getAttributeValue(NamespaceUri uri, string local) => original.getAttributeValue(uri, local);

        public override bool hasChildNodes() => original.hasChildNodes();

        public override void generateId(StringBuilder buffer)
        {
            // The "vc" prefix and the document number keep this id apart from that of the original
            // node and from those of other copies of it.
            buffer.append("vc" + treeInfo.getDocumentNumber());
            original.generateId(buffer);
        }

        public override NamespaceBinding[] getDeclaredNamespaces(NamespaceBinding[] buffer) => original.getDeclaredNamespaces(buffer);

        public override NamespaceMap getAllNamespaces() => original.getAllNamespaces();

        protected internal override SequenceIterator iterateAttributes(NodePredicate nodeTest) => wrapAll(original.iterateAttributeAxis(nodeTest), this);

        protected internal override SequenceIterator iterateChildren(NodePredicate nodeTest) => wrapAll(original.iterateChildAxis(nodeTest), this);

        /// <summary>
        /// The siblings get this node's parent wrapper as their own parent.
        /// </summary>
        protected internal override SequenceIterator iterateSiblings(NodePredicate nodeTest, bool forwards) => wrapAll(
            forwards ? original.iterateFollowingSiblingAxis(nodeTest) : original.iteratePrecedingSiblingAxis(nodeTest), (VirtualCopy)getParent());
    }
}
