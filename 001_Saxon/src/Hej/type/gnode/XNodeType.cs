namespace Saxon.Hej.type.gnode
{
    using Saxon.Ejava.util;
    using Saxon.Hej.om;
    using Saxon.Hej.pattern.qname;
    using Saxon.Hej.type;

    /// <summary>An item type whose instances are nodes of the XML data model.</summary>
    public abstract class XNodeType : GNodeType
    {
        public override Genre getGenre() => Genre.XNODE;

        public override ItemType getPrimitiveItemType()
        {
            int kind = getPrimitiveType();
            return kind == Type.NODE ? AnyXNodeType.getInstance() : NodeKindType.of(kind);
        }

        /// <summary>The condition on the names of the matched nodes.</summary>
        public virtual QNameTest getAllowedNodeNames() => AnyQNameTest.getInstance();

        public override QNameTest getQNameTest() => getAllowedNodeNames();

        /// <summary>The fingerprint every matched node of the given kind has, or -1 if there is none.</summary>
        public virtual int getRequiredFingerprint(int nodeKind) => -1;

        /// <summary>True if nilled elements can match.</summary>
        public virtual bool isNillable() => true;

        /// <summary>
        /// The type of the atomic values that atomizing a matched node yields, or null if the nodes
        /// have no typed value made of atomic values (element-only or empty content).
        /// </summary>
        public override PlainType getAtomizedItemType()
        {
            UType u = getUType();
            if (UType.COMMENT.union(UType.PI).union(UType.NAMESPACE).subsumes(u))
            {
                return BuiltInAtomicType.STRING;
            }
            if (UType.TEXT.union(UType.DOCUMENT).subsumes(u))
            {
                return BuiltInAtomicType.UNTYPED_ATOMIC;
            }
            if (!UType.ELEMENT.union(UType.ATTRIBUTE).subsumes(u))
            {
                return BuiltInAtomicType.ANY_ATOMIC;
            }
            return atomizedContent(getContentType());
        }

        private static PlainType atomizedContent(SchemaType type)
        {
            if (type == AnyType.INSTANCE || type == AnySimpleType.INSTANCE)
            {
                return BuiltInAtomicType.ANY_ATOMIC;
            }
            if (type == Untyped.INSTANCE)
            {
                return BuiltInAtomicType.UNTYPED_ATOMIC;
            }
            if (type is ComplexType ct)
            {
                if (ct.isSimpleContent())
                {
                    return atomizedContent(ct.getSimpleContentType());
                }
                return ct.isMixedContent() ? BuiltInAtomicType.UNTYPED_ATOMIC : null;
            }
            if (type is ListType lt)
            {
                return atomizedContent(lt.getItemType());
            }
            return type as PlainType ?? BuiltInAtomicType.ANY_ATOMIC;
        }

        /// <summary>Why the item does not match, as far as node kinds tell; empty if they do not rule it out.</summary>
        public virtual Optional<string> explainMismatch(Item item, TypeHierarchy th)
        {
            if (!(item is NodeInfo node))
            {
                return Optional<string>.of("The supplied value is not an XML node");
            }
            if (!getUType().overlaps(NodeKindType.of(node.getNodeKind()).getUType()))
            {
                return Optional<string>.of("The supplied node is " + (node.getNodeKind() == Type.ATTRIBUTE || node.getNodeKind() == Type.ELEMENT ? "an " : "a ") +
                    NodeKindType.describe(node.getNodeKind()) + " node");
            }
            return Optional<string>.empty();
        }
    }
}
