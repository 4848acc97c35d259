namespace Saxon.Hej.tree.wrapper
{
    using System.Collections.Generic;
    using Saxon.Ejava.lang;
    using Saxon.Hej.@event;
    using Saxon.Hej.om;
    using Saxon.Hej.pattern.nodetest;
    using Saxon.Hej.s9api;
    using Saxon.Hej.str;
    using Saxon.Hej.tree.iter;
    using Saxon.Hej.tree.util;
    using Saxon.Hej.type;
    using Saxon.Impl.DataModel;
    using Type = Saxon.Hej.type.Type;

    /// <summary>
    /// Base of the nodes that wrap a node of another tree model. A subclass supplies the node's
    /// properties and the attributes, children and siblings of the node (the iterate... hooks); the
    /// axes are built from those. Wrapped nodes are untyped.
    /// </summary>
    public abstract class AbstractNodeWrapper : VirtualNode
    {
        protected internal TreeInfo treeInfo;

        public abstract object getUnderlyingNode();

        public abstract int getNodeKind();

        public abstract GNode getParent();

        public abstract int compareOrder(GNode other);

        public abstract string getStringValue();

        public virtual UnicodeString getUnicodeStringValue() => StringView.of(getStringValue());

        public abstract string getLocalPart();

        public abstract NamespaceUri getNamespaceUri();

        public abstract string getPrefix();

        public virtual string getURI() => getNamespaceUri().ToString();

        public virtual string getDisplayName()
        {
            string prefix = getPrefix();
            return prefix.Length == 0 ? getLocalPart() : prefix + ":" + getLocalPart();
        }

        public abstract string getAttributeValue(NamespaceUri uri, string local);

        public abstract bool hasChildNodes();

        public abstract void generateId(StringBuilder buffer);

        public virtual NamespaceBinding[] getDeclaredNamespaces(NamespaceBinding[] buffer) => null;

        public virtual NamespaceMap getAllNamespaces() => null;

        public TreeInfo getTreeInfo() => treeInfo;

        public virtual string getSystemId() => treeInfo.getSystemId();

        public void setSystemId(string uri)
        {
            treeInfo.setSystemId(uri);
        }

        public virtual string getBaseURI() => Navigator.getBaseURI(this);

        public bool hasFingerprint() => false;

        public int getFingerprint()
        {
            string local = getLocalPart();
            return local.Length == 0 ? -1 : treeInfo.getConfiguration().getNamePool().allocateFingerprint(getNamespaceUri(), local);
        }

        public virtual SchemaType getSchemaType()
        {
            switch (getNodeKind())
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

        public NodeInfo getRoot()
        {
            NodeInfo node = this;
            for (NodeInfo parent; (parent = (NodeInfo)node.getParent()) != null;)
            {
                node = parent;
            }
            return node;
        }

        public virtual void copy(Receiver @out, int copyOptions, Location locationId)
        {
            Navigator.copy(this, @out, copyOptions, locationId);
        }

        /// <summary>The attributes of this element that satisfy the node test.</summary>
        protected internal abstract SequenceIterator iterateAttributes(NodePredicate nodeTest);

        /// <summary>The children of this node that satisfy the node test, in document order.</summary>
        protected internal abstract SequenceIterator iterateChildren(NodePredicate nodeTest);

        /// <summary>The following (forwards) or preceding siblings of this node, nearest first, that satisfy the node test.</summary>
        protected internal abstract SequenceIterator iterateSiblings(NodePredicate nodeTest, bool forwards);

        /// <summary>The descendants of this node (and the node itself, if asked) that satisfy the node test, in document order.</summary>
        protected virtual SequenceIterator iterateDescendants(NodePredicate nodeTest, bool includeSelf) =>
            Navigator.filter(new Navigator.DescendantIterator(this, includeSelf, true), nodeTest);

        private static NodePredicate orAny(NodePredicate predicate) => predicate ?? AnyGNode.TEST;

        private bool isAttributeOrNamespace()
        {
            int kind = getNodeKind();
            return kind == Type.ATTRIBUTE || kind == Type.NAMESPACE;
        }

        public SequenceIterator iterateAttributeAxis(NodePredicate predicate) =>
            getNodeKind() == Type.ELEMENT ? iterateAttributes(orAny(predicate)) : EmptyIterator.INSTANCE;

        public SequenceIterator iterateChildAxis(NodePredicate predicate) =>
            hasChildNodes() ? iterateChildren(orAny(predicate)) : EmptyIterator.INSTANCE;

        public SequenceIterator iterateDescendantAxis(NodePredicate predicate) =>
            hasChildNodes() ? iterateDescendants(orAny(predicate), false) : EmptyIterator.INSTANCE;

        public SequenceIterator iterateFollowingSiblingAxis(NodePredicate predicate) =>
            isAttributeOrNamespace() || getParent() == null ? EmptyIterator.INSTANCE : iterateSiblings(orAny(predicate), true);

        public SequenceIterator iteratePrecedingSiblingAxis(NodePredicate predicate) =>
            isAttributeOrNamespace() || getParent() == null ? EmptyIterator.INSTANCE : iterateSiblings(orAny(predicate), false);

        public SequenceIterator iterateFollowingAxis(NodePredicate predicate) =>
            Navigator.filter(new AxisIteratorOverEnumerator<NodeInfo>(following().GetEnumerator(), n => n), predicate);

        public SequenceIterator iteratePrecedingAxis(NodePredicate predicate) =>
            Navigator.filter(new AxisIteratorOverEnumerator<NodeInfo>(preceding().GetEnumerator(), n => n), predicate);

        /// <summary>
        /// The nodes after this one in document order, not its descendants: the subtrees of the
        /// following siblings of this node and of each of its ancestors. For an attribute, the
        /// descendants of its element come first.
        /// </summary>
        private IEnumerable<NodeInfo> following()
        {
            NodeInfo start = this;
            if (isAttributeOrNamespace())
            {
                start = (NodeInfo)getParent();
                if (start == null)
                {
                    yield break;
                }
                foreach (NodeInfo d in new IterableSequenceIterator<NodeInfo>(start.iterateDescendantAxis(null)))
                {
                    yield return d;
                }
            }
            for (NodeInfo n = start; n != null; n = (NodeInfo)n.getParent())
            {
                foreach (NodeInfo sibling in new IterableSequenceIterator<NodeInfo>(n.iterateFollowingSiblingAxis(null)))
                {
                    foreach (NodeInfo d in new IterableSequenceIterator<NodeInfo>(new Navigator.DescendantIterator(sibling, true, true)))
                    {
                        yield return d;
                    }
                }
            }
        }

        /// <summary>
        /// The nodes before this one in document order, not its ancestors, in reverse document
        /// order: the subtrees of the preceding siblings of this node and of each of its ancestors.
        /// For an attribute, those of its element.
        /// </summary>
        private IEnumerable<NodeInfo> preceding()
        {
            NodeInfo start = isAttributeOrNamespace() ? (NodeInfo)getParent() : this;
            for (NodeInfo n = start; n != null; n = (NodeInfo)n.getParent())
            {
                foreach (NodeInfo sibling in new IterableSequenceIterator<NodeInfo>(n.iteratePrecedingSiblingAxis(null)))
                {
                    foreach (NodeInfo d in new IterableSequenceIterator<NodeInfo>(new Navigator.DescendantIterator(sibling, true, false)))
                    {
                        yield return d;
                    }
                }
            }
        }
    }
}
