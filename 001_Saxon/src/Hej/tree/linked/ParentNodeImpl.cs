namespace Saxon.Hej.tree.linked
{
    using System.Collections.Generic;
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.tree.iter;
    using Saxon.Hej.tree.util;
    using Type = Saxon.Hej.type.Type;

    /// <summary>A node of the linked tree that can have children: a document or an element.</summary>
    public abstract class ParentNodeImpl : NodeImpl
    {
        private readonly List<NodeImpl> childList = new List<NodeImpl>();

        /// <summary>The child at the position given (from 0), or null.</summary>
        public NodeImpl getChildAt(int index) => index >= 0 && index < childList.Count ? childList[index] : null;

        public int getNumberOfChildren() => childList.Count;

        public override bool hasChildNodes() => childList.Count > 0;

        /// <summary>Add a node as the last child of this one.</summary>
        public void addChild(NodeImpl node)
        {
            node.rawParent = this;
            node.siblingIndex = childList.Count;
            childList.Add(node);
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
