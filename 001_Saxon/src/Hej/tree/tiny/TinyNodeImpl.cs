namespace Saxon.Hej.tree.tiny
{
    using Saxon.Ejava.lang;
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.tree.iter;
    using Saxon.Hej.tree.util;
    using Saxon.Hej.type;

    /// <summary>
    /// A node of a <see cref="TinyTree"/>: a light object naming the tree and the node's number in
    /// it. Two such objects for the same node are equal.
    /// </summary>
    public abstract class TinyNodeImpl : NodeInfo
    {
        protected readonly TinyTree tree;
        protected readonly int nodeNr;

        protected TinyNodeImpl(TinyTree tree, int nodeNr)
        {
            this.tree = tree;
            this.nodeNr = nodeNr;
        }

        /// <summary>The number of the node in its tree (for an attribute, its number among the attributes).</summary>
        public int getNodeNumber() => nodeNr;

        /// <summary>
        /// Attribute nodes override this, because their number counts among the attributes and not
        /// among the nodes.
        /// </summary>
        public virtual int getNodeKind() => tree.nodeKind[nodeNr];

        public TreeInfo getTreeInfo() => tree;

        public string getSystemId() => tree.getSystemId();

        public void setSystemId(string uri)
        {
            tree.setSystemId(uri);
        }

        public virtual string getBaseURI() => Navigator.getBaseURI(this);

        /// <summary>The name code of the node (see <see cref="TinyTree.makeNameCode"/>), or -1 if it has no name.</summary>
        protected virtual int getNameCode() => tree.nameCode[nodeNr];

        public bool hasFingerprint() => true;

        public int getFingerprint()
        {
            int code = getNameCode();
            // Masking keeps the fingerprint and drops the prefix part of the name code.
            return code < 0 ? -1 : code & NamePool.FP_MASK;
        }

        public string getLocalPart()
        {
            int code = getNameCode();
            return code < 0 ? "" : tree.getNamePool().getLocalName(code);
        }

        public NamespaceUri getNamespaceUri()
        {
            int code = getNameCode();
            return code < 0 ? NamespaceUri.NULL : tree.getNamePool().getURI(code);
        }

        public string getPrefix()
        {
            int code = getNameCode();
            return code < 0 ? "" : tree.getPrefixOf(code);
        }

        public string getDisplayName()
        {
            string prefix = getPrefix();
            return prefix.Length == 0 ? getLocalPart() : prefix + ":" + getLocalPart();
        }

        public abstract SchemaType getSchemaType();

        public abstract UnicodeString getUnicodeStringValue();

        public virtual string getAttributeValue(NamespaceUri uri, string local) => null;

        public NodeInfo getRoot() => tree.getNode(getRootNr());

        /// <summary>The number of the root of the node's tree (a tiny tree may hold several, one after another).</summary>
        protected virtual int getRootNr() => tree.getRootNr(nodeNr);

        public virtual bool hasChildNodes() => false;

        public virtual bool isId() => false;

        public virtual bool isIdref() => false;

        public virtual bool isNilled() => false;

        public virtual void generateId(StringBuilder buffer)
        {
            // For example, "d3n17" is node 17 of document 3. The document number keeps ids
            // distinct across trees.
            buffer.append("d" + tree.getDocumentNumber() + "n" + nodeNr);
        }

        public virtual NamespaceBinding[] getDeclaredNamespaces(NamespaceBinding[] buffer) => null;

        public virtual NamespaceMap getAllNamespaces() => null;

        public virtual NodeInfo getParent()
        {
            int p = tree.getParentNr(nodeNr);
            return p < 0 ? null : tree.getNode(p);
        }

        GNode GNode.getParent() => getParent();

        /// <summary>A key that orders the nodes of one tree in document order.</summary>
        protected virtual long getSequenceKey() => (long)nodeNr << 32;

        public int compareOrder(GNode other)
        {
            // Within one tree, order follows the sequence keys. Across trees, the document numbers
            // decide, so each tree's nodes stay together.
            if (other is TinyNodeImpl t && t.tree == tree)
            {
                return getSequenceKey().CompareTo(t.getSequenceKey());
            }
            if (other is NodeInfo n)
            {
                return tree.getDocumentNumber().CompareTo(n.getTreeInfo().getDocumentNumber());
            }
            throw new IllegalArgumentException("Cannot compare the document order of an XML node with a node of another kind");
        }

        public virtual SequenceIterator iterateAttributeAxis(NodePredicate predicate) => EmptyIterator.INSTANCE;

        public virtual SequenceIterator iterateChildAxis(NodePredicate predicate) =>
            new TinyAxisIterator(tree, tree.getFirstChildNr(nodeNr), tree.getNextSiblingNr, predicate);

        public virtual SequenceIterator iterateDescendantAxis(NodePredicate predicate)
        {
            int end = tree.getEndOfSubtree(nodeNr);
            // Descendants are the numbers after this node up to the end of its subtree, exclusive.
            // For example, node 4 with end 9 gives nodes 5 to 8, and a node with no descendants
            // gives none.
            return new TinyAxisIterator(tree, nodeNr + 1 < end ? nodeNr + 1 : -1, k => k + 1 < end ? k + 1 : -1, predicate);
        }

        public virtual SequenceIterator iterateFollowingSiblingAxis(NodePredicate predicate) =>
            new TinyAxisIterator(tree, tree.getNextSiblingNr(nodeNr), tree.getNextSiblingNr, predicate);

        public virtual SequenceIterator iteratePrecedingSiblingAxis(NodePredicate predicate) =>
            new TinyAxisIterator(tree, tree.getPreviousSiblingNr(nodeNr), tree.getPreviousSiblingNr, predicate);

        public virtual SequenceIterator iterateFollowingAxis(NodePredicate predicate) =>
            followingFrom(tree.getEndOfSubtree(nodeNr), predicate);

        /// <summary>The nodes from the given number to the end of the tree.</summary>
        protected SequenceIterator followingFrom(int start, NodePredicate predicate)
        {
            // The end is taken from this node's own root, because one tree can hold several roots
            // one after another.
            int end = tree.getEndOfSubtree(getRootNr());
            return new TinyAxisIterator(tree, start < end ? start : -1, k => k + 1 < end ? k + 1 : -1, predicate);
        }

        public virtual SequenceIterator iteratePrecedingAxis(NodePredicate predicate)
        {
            int ancestor = tree.getParentNr(nodeNr);
            int root = getRootNr();
            // The step walks backwards through node numbers and skips ancestors, which come
            // earlier but are not on this axis. It stops before the root, which is itself an
            // ancestor.
            int step(int k)
            {
                int j = k - 1;
                while (j >= root && j == ancestor)
                {
                    // Once an ancestor is passed, the next one to skip is that ancestor's parent.
                    ancestor = tree.getParentNr(ancestor);
                    j--;
                }
                return j >= root ? j : -1;
            }
            return new TinyAxisIterator(tree, step(nodeNr), step, predicate);
        }

        public override bool Equals(object other) =>
            other is TinyNodeImpl t && t.tree == tree && t.nodeNr == nodeNr && t.getNodeKind() == getNodeKind();

        /// <summary>
        /// This uses the same fields as Equals, so equal nodes hash alike.
        /// </summary>
        public override int GetHashCode() => (int)tree.getDocumentNumber() * 1000003 + nodeNr * 31 + getNodeKind();

        public override string ToString()
        {
            StringBuilder id = new StringBuilder();
            generateId(id);
            return id.ToString();
        }
    }
}
