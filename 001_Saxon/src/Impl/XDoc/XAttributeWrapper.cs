namespace Saxon.Impl.XDoc
{
    using System.Xml.Linq;
    using Saxon.Ejava.lang;
    using Saxon.Hej.om;
    using Saxon.Hej.tree.iter;
    using Saxon.Hej.tree.util;
    using Saxon.Hej.tree.wrapper;
    using Type = Saxon.Hej.type.Type;

    /// <summary>An attribute node wrapping a LINQ to XML attribute (never a namespace declaration) of a wrapped element.</summary>
    public class XAttributeWrapper : AbstractNodeWrapper, SiblingCountingNode
    {
        private readonly XAttribute attribute;
        private readonly XNodeWrapper parent;
        /// <summary>
        /// Must match the attribute's position among the element's non-declaration attributes,
        /// since Navigator.compareOrder orders attributes by getSiblingPosition.
        /// </summary>
        private readonly int index;

        /// <param name="index">the position of the attribute among the element's attributes that are not namespace declarations</param>
        public XAttributeWrapper(XAttribute attribute, XNodeWrapper parent, int index)
        {
            this.attribute = attribute;
            this.parent = parent;
            this.index = index;
            // Shares the owning element's tree.
            treeInfo = parent.getTreeInfo();
        }

        public override object getUnderlyingNode() => attribute;

        public override int getNodeKind() => Type.ATTRIBUTE;

        public override GNode getParent() => parent;

        public int getSiblingPosition() => index;

        public override int compareOrder(GNode other) =>
            other is SiblingCountingNode node ? Navigator.compareOrder(this, node) : -other.compareOrder(this);

        /// <summary>
        /// Identity is the underlying XAttribute, so separately made wrappers of one attribute are
        /// equal.
        /// </summary>
        public override bool Equals(object other) => other is XAttributeWrapper w && w.attribute == attribute;

        public override int GetHashCode() => attribute.GetHashCode();

        public override string getStringValue() => attribute.Value;

        public override string getLocalPart() => attribute.Name.LocalName;

        public override NamespaceUri getNamespaceUri() => NamespaceUri.of(attribute.Name.NamespaceName);

        public override string getPrefix()
        {
            XNamespace ns = attribute.Name.Namespace;
            // No namespace gives ""; otherwise the prefix in scope at the owning element, or ""
            // when none is found or the attribute has no parent.
            return ns == XNamespace.None ? "" : attribute.Parent?.GetPrefixOfNamespace(ns) ?? "";
        }

        public override string getAttributeValue(NamespaceUri uri, string local) => null;

        public override bool hasChildNodes() => false;

        public override void generateId(StringBuilder buffer)
        {
            Navigator.appendSequentialKey(this, buffer, true);
        }

        /// <summary>
        /// An attribute has no attributes, children or siblings, so every axis here is empty.
        /// </summary>
        protected internal override SequenceIterator iterateAttributes(NodePredicate nodeTest) => EmptyIterator.INSTANCE;

        protected internal override SequenceIterator iterateChildren(NodePredicate nodeTest) => EmptyIterator.INSTANCE;

        protected internal override SequenceIterator iterateSiblings(NodePredicate nodeTest, bool forwards) => EmptyIterator.INSTANCE;
    }
}
