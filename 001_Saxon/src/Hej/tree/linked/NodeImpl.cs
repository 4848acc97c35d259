namespace Saxon.Hej.tree.linked
{
    using System.Collections.Generic;
    using Saxon.Ejava.lang;
    using Saxon.Hej.@event;
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.tree.iter;
    using Saxon.Hej.tree.util;
    using Saxon.Hej.type;

    /// <summary>
    /// A node of the linked tree: an object per node that knows its parent and its position among the
    /// parent's children. Document order follows the sequence number given when the node was built.
    /// </summary>
    public abstract class NodeImpl : MutableNodeInfo
    {
        // the parent as held in the tree: for the root of a parentless tree, its imaginary document
        internal ParentNodeImpl rawParent;
        /// <summary>
        /// The position among the parent's children. For an attribute, it is the index in the
        /// element's attribute map.
        /// </summary>
        internal int siblingIndex;
        /// <summary>
        /// A preorder number given by the builder and given again by renumber after changes.
        /// </summary>
        internal int sequence;

        public abstract int getNodeKind();

        public abstract UnicodeString getUnicodeStringValue();

        public abstract SchemaType getSchemaType();

        /// <summary>The parent node, or null for the root (a tree without document node has none above its element).</summary>
        public virtual NodeInfo getParent() => rawParent is DocumentImpl d && d.isImaginary() ? null : rawParent;

        GNode GNode.getParent() => getParent();

        /// <summary>The position of the node among its parent's children, from 0.</summary>
        public int getSiblingPosition() => siblingIndex;

        /// <summary>A key that orders the nodes of one tree in document order.</summary>
        protected internal virtual long getSequenceNumber() => (long)sequence << 32;

        /// <summary>The document node holding the tree (imaginary where the tree has no document node), or null if the node is not in a tree.</summary>
        public DocumentImpl getPhysicalRoot()
        {
            // Follows rawParent, so it reaches an imaginary document too. A detached subtree ends
            // at a node that is not a document, which gives null.
            NodeImpl n = this;
            while (n.rawParent != null)
            {
                n = n.rawParent;
            }
            return n as DocumentImpl;
        }

        public virtual TreeInfo getTreeInfo() => getPhysicalRoot();

        public virtual Configuration getConfiguration() => getTreeInfo().getConfiguration();

        public NamePool getNamePool() => getConfiguration().getNamePool();

        public NodeInfo getRoot()
        {
            // Uses getParent, so for a tree without a document node this stops at the element.
            NodeInfo n = this;
            for (NodeInfo p; (p = n.getParent() as NodeInfo) != null;)
            {
                n = p;
            }
            return n;
        }

        /// <summary>
        /// A node's system ID is its parent's. A detached node has none.
        /// </summary>
        public virtual string getSystemId() => rawParent?.getSystemId();

        public virtual void setSystemId(string uri)
        {
            getPhysicalRoot()?.setSystemId(uri);
        }

        public virtual string getBaseURI() => Navigator.getBaseURI(this);

        public virtual int getLineNumber() => rawParent?.getLineNumber() ?? -1;

        public virtual int getColumnNumber() => rawParent?.getColumnNumber() ?? -1;

        /// <summary>The name of the node, or null if it has none.</summary>
        public virtual NodeName getNodeName() => null;

        public bool hasFingerprint() => true;

        /// <summary>
        /// -1 for a node without a name.
        /// </summary>
        public int getFingerprint() => getNodeName()?.obtainFingerprint(getNamePool()) ?? -1;

        public string getLocalPart() => getNodeName()?.getLocalPart() ?? "";

        public NamespaceUri getNamespaceUri() => getNodeName()?.getNamespaceUri() ?? NamespaceUri.NULL;

        public string getDisplayName() => getNodeName()?.getDisplayName() ?? "";

        public string getPrefix() => getNodeName()?.getPrefix() ?? "";

        public virtual string getAttributeValue(NamespaceUri uri, string local) => null;

        public virtual bool hasChildNodes() => false;

        public virtual NamespaceBinding[] getDeclaredNamespaces(NamespaceBinding[] buffer) => null;

        public virtual NamespaceMap getAllNamespaces() => null;

        public virtual void generateId(StringBuilder buffer)
        {
            // Document 3, node 7 gives "d3n7". This is unique only while sequence numbers are
            // distinct.
            buffer.append("d" + getTreeInfo().getDocumentNumber() + "n" + sequence);
        }

        public virtual NodeImpl getNextSibling() => rawParent?.getChildAt(siblingIndex + 1);

        public virtual NodeImpl getPreviousSibling() => siblingIndex > 0 ? rawParent?.getChildAt(siblingIndex - 1) : null;

        public int compareOrder(GNode other)
        {
            // Nodes of one tree compare by sequence key. Nodes of different trees compare by
            // document number, so each tree's nodes stay together.
            if (other is NodeImpl n && n.getPhysicalRoot() == getPhysicalRoot())
            {
                return getSequenceNumber().CompareTo(n.getSequenceNumber());
            }
            if (other is NodeInfo o)
            {
                return getTreeInfo().getDocumentNumber().CompareTo(o.getTreeInfo().getDocumentNumber());
            }
            throw new IllegalArgumentException("Cannot compare the document order of an XML node with a node of another kind");
        }

        public IEnumerable<NodeInfo> children() => new Navigator.ChildrenAsIterable(this, null);

        public IEnumerable<NodeInfo> children(NodePredicate filter) => new Navigator.ChildrenAsIterable(this, filter);

        public SequenceIterator iterateAncestorAxis(NodePredicate predicate) =>
            Navigator.filter(new IncrementalIterator(this, n => n.getParent()), predicate);

        public virtual SequenceIterator iterateAttributeAxis(NodePredicate predicate) => EmptyIterator.INSTANCE;

        public virtual SequenceIterator iterateChildAxis(NodePredicate predicate) => EmptyIterator.INSTANCE;

        public virtual SequenceIterator iterateDescendantAxis(NodePredicate predicate) => EmptyIterator.INSTANCE;

        public SequenceIterator iterateFollowingSiblingAxis(NodePredicate predicate) =>
            Navigator.filter(new IncrementalIterator(this, n => ((NodeImpl)n).getNextSibling()), predicate);

        public SequenceIterator iteratePrecedingSiblingAxis(NodePredicate predicate) =>
            Navigator.filter(new IncrementalIterator(this, n => ((NodeImpl)n).getPreviousSibling()), predicate);

        /// <summary>
        /// The nodes after this one's subtree, in document order: the following siblings of it and of its
        /// ancestors, with their subtrees (for an attribute, its element's descendants first).
        /// </summary>
        public SequenceIterator iterateFollowingAxis(NodePredicate predicate)
        {
            List<NodeInfo> nodes = new List<NodeInfo>();
            NodeImpl start = this;
            // An attribute's following nodes begin with its element's descendants, since
            // attributes precede the element's children.
            if (getNodeKind() == Saxon.Hej.type.Type.ATTRIBUTE)
            {
                start = rawParent;
                collect(new Navigator.DescendantIterator(start, false, true), nodes);
            }
            // Climbs by getParent, so it stops at the root and never reaches the imaginary
            // document.
            for (NodeImpl a = start; a != null; a = a.getParent() as NodeImpl)
            {
                for (NodeImpl s = a.getNextSibling(); s != null; s = s.getNextSibling())
                {
                    collect(new Navigator.DescendantIterator(s, true, true), nodes);
                }
            }
            // The whole list is built before the first node is returned. Its cost grows with the
            // rest of the document.
            return Navigator.filter(new ListIterator.Of<NodeInfo>(nodes), predicate);
        }

        /// <summary>The nodes before this one that are not its ancestors, in reverse document order.</summary>
        public virtual SequenceIterator iteratePrecedingAxis(NodePredicate predicate)
        {
            List<NodeInfo> nodes = new List<NodeInfo>();
            // Only siblings of this node and of its ancestors are visited, so ancestors are left
            // out. Each sibling's subtree comes in reverse order.
            for (NodeImpl a = this; a != null; a = a.getParent() as NodeImpl)
            {
                for (NodeImpl s = a.getPreviousSibling(); s != null; s = s.getPreviousSibling())
                {
                    collect(new Navigator.DescendantIterator(s, true, false), nodes);
                }
            }
            return Navigator.filter(new ListIterator.Of<NodeInfo>(nodes), predicate);
        }

        private static void collect(SequenceIterator iter, List<NodeInfo> nodes)
        {
            for (Item item; (item = iter.next()) != null;)
            {
                nodes.Add((NodeInfo)item);
            }
        }

        /// <summary>
        /// A node is deleted when it has no parent, except a document, which never has one.
        /// </summary>
        public bool isDeleted() => rawParent == null && getNodeKind() != Saxon.Hej.type.Type.DOCUMENT;

        public virtual void delete()
        {
            if (rawParent != null)
            {
                // Take the root before unlinking, because afterwards getPhysicalRoot can no longer
                // reach it. Renumbering then restores document order.
                DocumentImpl root = getPhysicalRoot();
                rawParent.removeChildAt(siblingIndex);
                rawParent = null;
                root?.renumber();
            }
        }

        public void insertSiblings(NodeInfo[] source, bool before, bool inherit)
        {
            // An attribute's siblingIndex is not a child position, so it cannot anchor an
            // insertion.
            if (rawParent == null || getNodeKind() == Saxon.Hej.type.Type.ATTRIBUTE)
            {
                throw new IllegalStateException("Cannot add siblings to a node with no parent");
            }
            // Before goes at this node's own index, after goes one past it.
            rawParent.insertChildrenAt(before ? siblingIndex : siblingIndex + 1, source, inherit);
        }

        public virtual void replace(NodeInfo[] replacement, bool inherit)
        {
            ParentNodeImpl parent = rawParent;
            if (parent == null)
            {
                throw new IllegalStateException("Cannot replace a node with no parent");
            }
            // Saved before delete, which clears the parent link.
            int index = siblingIndex;
            delete();
            parent.insertChildrenAt(index, replacement, inherit);
        }

        public virtual void insertChildren(NodeInfo[] source, bool atStart, bool inherit)
        {
            throw new UnsupportedOperationException("Only a document or element node can have children");
        }

        public virtual void removeAttribute(NodeInfo attribute)
        {
        }

        public virtual void addAttribute(NodeName name, SimpleType attType, string value, int properties, bool inheritNamespaces)
        {
            throw new UnsupportedOperationException("Only an element can have attributes");
        }

        public virtual void rename(NodeName newName, bool inheritNamespaces)
        {
            throw new UnsupportedOperationException("Only an element, attribute or processing instruction can be renamed");
        }

        public virtual void replaceStringValue(UnicodeString stringValue)
        {
            throw new UnsupportedOperationException("The value of a node of this kind cannot be replaced");
        }

        public virtual void removeTypeAnnotation()
        {
        }

        public virtual void setTypeAnnotation(SchemaType type)
        {
        }

        public virtual void setAttributes(AttributeMap attributes)
        {
            throw new UnsupportedOperationException("Only an element can have attributes");
        }

        /// <summary>
        /// A new builder for a tree of lasting durability in this node's configuration.
        /// </summary>
        public Builder newBuilder() => new LinkedTreeBuilder(new PipelineConfiguration(getConfiguration()), Durability.LASTING);

        public override string ToString()
        {
            StringBuilder id = new StringBuilder();
            generateId(id);
            return id.ToString();
        }
    }
}
