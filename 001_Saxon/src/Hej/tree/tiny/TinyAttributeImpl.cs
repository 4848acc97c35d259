namespace Saxon.Hej.tree.tiny
{
    using Saxon.Ejava.lang;
    using Saxon.Hej.@event;
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.tree.iter;
    using Saxon.Hej.type;
    using Type = Saxon.Hej.type.Type;

    /// <summary>
    /// An attribute node of a tiny tree, known by its number among the tree's attributes. In document
    /// order it follows its element and precedes the element's children.
    /// </summary>
    public sealed class TinyAttributeImpl : TinyNodeImpl
    {
        public TinyAttributeImpl(TinyTree tree, int attributeNr) : base(tree, attributeNr)
        {
        }

        private int getParentNr() => tree.attParent[nodeNr];

        public override int getNodeKind() => Type.ATTRIBUTE;

        protected override int getNameCode() => tree.attCode[nodeNr];

        protected override int getRootNr() => tree.getRootNr(getParentNr());

        public override NodeInfo getParent() => tree.getNode(getParentNr());

        protected override long getSequenceKey() => ((long)getParentNr() << 32) + 1 + (nodeNr - tree.alpha[getParentNr()]);

        public override UnicodeString getUnicodeStringValue() => StringView.tidy(tree.attValue[nodeNr]);

        public override SchemaType getSchemaType() => (SchemaType)tree.getAttributeType(nodeNr) ?? BuiltInAtomicType.UNTYPED_ATOMIC;

        /// <summary>True if the attribute was not in the source but was added from a default in the schema.</summary>
        public bool isDefaultedAttribute() => (tree.getAttributeProperties(nodeNr) & ReceiverOption.DEFAULTED_VALUE) != 0;

        /// <summary>True for xml:id and for an attribute marked or typed as an ID.</summary>
        public override bool isId() =>
            (tree.getAttributeProperties(nodeNr) & ReceiverOption.IS_ID) != 0 || getSchemaType().isIdType()
            || (getLocalPart() == "id" && getNamespaceUri().Equals(NamespaceUri.XML));

        /// <summary>True for an attribute marked or typed as an IDREF or IDREFS.</summary>
        public override bool isIdref() => (tree.getAttributeProperties(nodeNr) & ReceiverOption.IS_IDREF) != 0 || getSchemaType().isIdRefType();

        public override void generateId(StringBuilder buffer)
        {
            getParent().generateId(buffer);
            buffer.append("a" + (nodeNr - tree.alpha[getParentNr()]));
        }

        public override SequenceIterator iterateChildAxis(NodePredicate predicate) => EmptyIterator.INSTANCE;

        public override SequenceIterator iterateDescendantAxis(NodePredicate predicate) => EmptyIterator.INSTANCE;

        public override SequenceIterator iterateFollowingSiblingAxis(NodePredicate predicate) => EmptyIterator.INSTANCE;

        public override SequenceIterator iteratePrecedingSiblingAxis(NodePredicate predicate) => EmptyIterator.INSTANCE;

        /// <summary>The nodes after the element in document order, its descendants included.</summary>
        public override SequenceIterator iterateFollowingAxis(NodePredicate predicate) => followingFrom(getParentNr() + 1, predicate);

        public override SequenceIterator iteratePrecedingAxis(NodePredicate predicate) => getParent().iteratePrecedingAxis(predicate);
    }
}
