namespace Saxon.Hej.tree.linked
{
    using System.Collections.Generic;
    using Saxon.Hej.@event;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.tree.iter;
    using Saxon.Hej.tree.util;
    using Type = Saxon.Hej.type.Type;

    /// <summary>A node of the linked tree that can have children: a document or an element.</summary>
    public abstract class ParentNodeImpl : NodeImpl
    {
        /// <summary>
        /// Children are held in document order, and each child's siblingIndex always equals its
        /// position in this list.
        /// </summary>
        private readonly List<NodeImpl> childList = new List<NodeImpl>();

        /// <summary>The child at the position given (from 0), or null.</summary>
        public NodeImpl getChildAt(int index) => index >= 0 && index < childList.Count ? childList[index] : null;

        public int getNumberOfChildren() => childList.Count;

        public override bool hasChildNodes() => childList.Count > 0;

        /// <summary>Add a node as the last child of this one.</summary>
        public void addChild(NodeImpl node)
        {
            node.rawParent = this;
            // This is set before the Add, so the count is exactly the position the node will take.
            node.siblingIndex = childList.Count;
            childList.Add(node);
        }

        internal void removeChildAt(int index)
        {
            childList.RemoveAt(index);
            // Removing a child shifts every later one down by one, so only their indexes, from the
            // removed position on, need renumbering.
            for (int i = index; i < childList.Count; i++)
            {
                childList[i].siblingIndex = i;
            }
        }

        public override void insertChildren(NodeInfo[] source, bool atStart, bool inherit)
        {
            insertChildrenAt(atStart ? 0 : childList.Count, source, inherit);
        }

        /// <summary>
        /// Insert the nodes as children from the position given: parentless nodes of this model are
        /// moved in, others copied; attributes are added to this element instead.
        /// </summary>
        internal void insertChildrenAt(int index, NodeInfo[] source, bool inherit)
        {
            // The nodes are gathered first and inserted in one step, so later siblings are
            // renumbered only once.
            List<NodeImpl> nodes = new List<NodeImpl>();
            foreach (NodeInfo n in source)
            {
                if (n.getNodeKind() == Type.ATTRIBUTE)
                {
                    // An attribute in the source goes onto this node as an attribute, not into the
                    // child list.
                    addAttribute(NameOfNode.makeName(n), (Saxon.Hej.type.SimpleType)n.getSchemaType(), n.getStringValue(), 0, inherit);
                }
                else
                {
                    adopt(n, nodes);
                }
            }
            // The namespaces are read once, before any new child is attached.
            NamespaceMap inherited = inherit ? getAllNamespaces() : null;
            foreach (NodeImpl node in nodes)
            {
                node.rawParent = this;
                if (inherited != null && node is ElementImpl e)
                {
                    e.inheritNamespaces(inherited);
                }
            }
            childList.InsertRange(index, nodes);
            // Every child from the insertion point on has moved, so its sibling index is
            // renumbered.
            for (int i = index; i < childList.Count; i++)
            {
                childList[i].siblingIndex = i;
            }
            // The new nodes shift the document order of the whole tree, so it is renumbered from
            // its root.
            getPhysicalRoot()?.renumber();
        }

        private void adopt(NodeInfo n, List<NodeImpl> nodes)
        {
            // Only a parentless non-document node of this model, or one under an imaginary
            // document, is moved in; any other node is copied, so its own tree stays as it was.
            if (n is NodeImpl ni && (ni.rawParent == null || ni.rawParent is DocumentImpl d && d.isImaginary()) && ni.getNodeKind() != Type.DOCUMENT)
            {
                // It is detached from its imaginary document first, so that document's sibling
                // indexes stay consistent.
                ni.rawParent?.removeChildAt(ni.siblingIndex);
                nodes.Add(ni);
                return;
            }
            Builder builder = newBuilder();
            builder.open();
            n.copy(builder, CopyOptions.ALL_NAMESPACES | CopyOptions.TYPE_ANNOTATIONS, Loc.NONE);
            builder.close();
            NodeImpl copy = (NodeImpl)builder.getCurrentRoot();
            // A copied document adds only its children, each detached from the front in turn.
            if (copy is DocumentImpl doc)
            {
                while (doc.hasChildNodes())
                {
                    NodeImpl child = doc.getChildAt(0);
                    doc.removeChildAt(0);
                    child.rawParent = null;
                    nodes.Add(child);
                }
            }
            else
            {
                // When the copy is parentless, the recursive call takes the first branch and moves
                // it in.
                adopt(copy, nodes);
            }
        }

        /// <summary>Replace the children by a text node holding the value (none if it is empty).</summary>
        public override void replaceStringValue(UnicodeString stringValue)
        {
            foreach (NodeImpl child in childList)
            {
                // The old children are detached before the list is cleared, so none still points
                // to this node.
                child.rawParent = null;
            }
            childList.Clear();
            // An empty value leaves no children at all, rather than an empty text node.
            if (stringValue.length() > 0)
            {
                addChild(new TextImpl(stringValue));
            }
            getPhysicalRoot()?.renumber();
        }

        public override SequenceIterator iterateChildAxis(NodePredicate predicate) =>
            Navigator.filter(new ListIterator.Of<NodeImpl>(childList), predicate);

        public override SequenceIterator iterateDescendantAxis(NodePredicate predicate) =>
            Navigator.filter(new Navigator.DescendantIterator(this, false, true), predicate);

        /// <summary>The concatenated text of the descendant text nodes.</summary>
        public override UnicodeString getUnicodeStringValue()
        {
            UnicodeBuilder sb = new UnicodeBuilder();
            appendText(sb);
            return sb.toUnicodeString();
        }

        /// <summary>
        /// This walks depth-first in document order, and only text nodes contribute. Comments and
        /// processing instructions add nothing.
        /// </summary>
        private void appendText(UnicodeBuilder sb)
        {
            foreach (NodeImpl child in childList)
            {
                if (child.getNodeKind() == Type.TEXT)
                {
                    sb.accept(child.getUnicodeStringValue());
                }
                else if (child is ParentNodeImpl p)
                {
                    p.appendText(sb);
                }
            }
        }
    }
}
