namespace Saxon.Hej.tree.linked
{
    using System.Collections.Generic;
    using Saxon.Ejava.lang;
    using Saxon.Hej.@event;
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.type;
    using Type = Saxon.Hej.type.Type;

    /// <summary>
    /// An attribute node of the linked tree: a view of one entry of its element's attribute map, made
    /// when asked for. In document order it follows its element and precedes the element's children.
    /// </summary>
    public sealed class AttributeImpl : NodeImpl
    {
        /// <summary>
        /// The node holds only its element and its index in the element's attribute map. Removing
        /// an earlier attribute changes which entry this view reads.
        /// </summary>
        public AttributeImpl(ElementImpl element, int index)
        {
            rawParent = element;
            siblingIndex = index;
        }

        private AttributeInfo getInfo() => ((ElementImpl)rawParent).attributes().itemAt(siblingIndex);

        public override int getNodeKind() => Type.ATTRIBUTE;

        public override NodeInfo getParent() => rawParent;

        public override NodeName getNodeName() => getInfo().getNodeName();

        public override UnicodeString getUnicodeStringValue() => StringView.tidy(getInfo().getValue());

        /// <summary>
        /// An entry with no type counts as untypedAtomic.
        /// </summary>
        public override SchemaType getSchemaType() => (SchemaType)getInfo().getType() ?? BuiltInAtomicType.UNTYPED_ATOMIC;

        /// <summary>
        /// With the base key of sequence &lt;&lt; 32, attributes sort after their element and
        /// before the next node. Element sequence 5 gives key 21474836480, and its attribute 2
        /// gives 21474836483.
        /// </summary>
        protected internal override long getSequenceNumber() => rawParent.getSequenceNumber() + 1 + siblingIndex;

        /// <summary>True for xml:id and for an attribute marked or typed as an ID.</summary>
        public bool isId() =>
            (getInfo().getProperties() & ReceiverOption.IS_ID) != 0 || getSchemaType().isIdType()
            || (getLocalPart() == "id" && getNamespaceUri().Equals(NamespaceUri.XML));

        private ElementImpl element => (ElementImpl)rawParent;

        public override void delete()
        {
            element.removeAttribute(this);
            rawParent = null;
        }

        public override void replace(NodeInfo[] replacement, bool inherit)
        {
            // Keep the element first: delete clears rawParent, after which the element property
            // gives null.
            ElementImpl e = element;
            delete();
            foreach (NodeInfo n in replacement)
            {
                e.addAttribute(NameOfNode.makeName(n), (SimpleType)n.getSchemaType(), n.getStringValue(), 0, inherit);
            }
        }

        private void update(NodeName name, SimpleType type, string value)
        {
            AttributeInfo info = getInfo();
            List<AttributeInfo> atts = element.attributes().asList();
            // The new entry goes at the same index and keeps the old location and properties, so
            // this node still refers to it once the new map is installed.
            atts[siblingIndex] = new AttributeInfo(name, type, value, info.getLocation(), info.getProperties());
            element.setAttributes(SmallAttributeMap.of(atts));
        }

        public override void rename(NodeName newName, bool inheritNamespaces)
        {
            update(newName, getInfo().getType(), getInfo().getValue());
            // Make sure the new name's prefix is bound on the element.
            element.bindPrefixOf(newName);
        }

        public override void replaceStringValue(UnicodeString stringValue)
        {
            update(getNodeName(), getInfo().getType(), stringValue.ToString());
        }

        public override void setTypeAnnotation(SchemaType type)
        {
            update(getNodeName(), (SimpleType)type, getInfo().getValue());
        }

        public override void removeTypeAnnotation()
        {
            update(getNodeName(), BuiltInAtomicType.UNTYPED_ATOMIC, getInfo().getValue());
            // An element's type covers its attributes, so its annotation cannot stand once an
            // attribute becomes untyped.
            element.removeTypeAnnotation();
        }

        /// <summary>
        /// siblingIndex holds the attribute-map index, not a child position, so the inherited
        /// sibling navigation would give wrong nodes.
        /// </summary>
        public override NodeImpl getNextSibling() => null;

        public override NodeImpl getPreviousSibling() => null;

        /// <summary>
        /// An attribute's preceding nodes are those of its element.
        /// </summary>
        public override SequenceIterator iteratePrecedingAxis(NodePredicate predicate) => rawParent.iteratePrecedingAxis(predicate);

        public override void generateId(StringBuilder buffer)
        {
            rawParent.generateId(buffer);
            // The element's id followed by "a" and the index, for example "d3n7a2".
            buffer.append("a" + siblingIndex);
        }

        /// <summary>
        /// A new view is made each time one is asked for, so identity is the element plus the
        /// index, not the object.
        /// </summary>
        public override bool Equals(object other) => other is AttributeImpl a && a.rawParent == rawParent && a.siblingIndex == siblingIndex;

        public override int GetHashCode() => rawParent.GetHashCode() * 31 + siblingIndex;
    }
}
