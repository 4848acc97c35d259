namespace Saxon.Hej.tree.linked
{
    using System.Collections.Generic;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.om;
    using Saxon.Hej.tree.util;
    using Saxon.Hej.type;
    using Type = Saxon.Hej.type.Type;

    /// <summary>
    /// An element node of the linked tree, holding its name, type annotation, attributes, in-scope
    /// namespaces and the place in the source where it starts. Subclasses may be made by a <see cref="NodeFactory"/>.
    /// </summary>
    public class ElementImpl : ParentNodeImpl
    {
        private NodeName nodeName;
        private SchemaType type;
        private AttributeMap attributeMap = EmptyAttributeMap.INSTANCE;
        private NamespaceMap namespaceMap = NamespaceMap.emptyMap();
        private string systemId;
        private int lineNumber = -1;
        private int columnNumber = -1;

        /// <summary>Set the name, type, attributes, parent and document-order number of a newly made element.</summary>
        public void initialise(NodeName elemName, SchemaType elementType, AttributeMap atts, NodeInfo parent, int sequenceNumber)
        {
            nodeName = elemName;
            type = elementType;
            attributeMap = atts ?? EmptyAttributeMap.INSTANCE;
            rawParent = (ParentNodeImpl)parent;
            sequence = sequenceNumber;
        }

        /// <summary>Record where the element starts in its source.</summary>
        public void setLocation(string systemId, int line, int column)
        {
            this.systemId = systemId;
            lineNumber = line;
            columnNumber = column;
        }

        public void setNamespaceMap(NamespaceMap namespaces)
        {
            namespaceMap = namespaces ?? NamespaceMap.emptyMap();
        }

        public override int getNodeKind() => Type.ELEMENT;

        public override NodeName getNodeName() => nodeName;

        public override SchemaType getSchemaType() => type ?? Untyped.INSTANCE;

        public override string getSystemId() => systemId ?? base.getSystemId();

        public override void setSystemId(string uri)
        {
            systemId = uri;
        }

        public override int getLineNumber() => lineNumber;

        public override int getColumnNumber() => columnNumber;

        public AttributeMap attributes() => attributeMap;

        public override void setAttributes(AttributeMap atts)
        {
            attributeMap = atts;
        }

        public override void setTypeAnnotation(SchemaType type)
        {
            this.type = type;
        }

        public override void addAttribute(NodeName name, SimpleType attType, string value, int properties, bool inheritNamespaces)
        {
            attributeMap = attributeMap.put(new AttributeInfo(name, attType, value, Loc.NONE, properties));
            bindPrefixOf(name);
        }

        public override void removeAttribute(NodeInfo attribute)
        {
            if (attribute is AttributeImpl a && a.rawParent == this)
            {
                attributeMap = attributeMap.remove(a.getNodeName());
            }
        }

        public override void rename(NodeName newName, bool inheritNamespaces)
        {
            nodeName = newName;
            bindPrefixOf(newName);
        }

        /// <summary>Make sure the prefix of a name given to the element or an attribute is bound to its namespace.</summary>
        internal void bindPrefixOf(NodeName name)
        {
            if (!name.getNamespaceUri().isEmpty() && name.getPrefix().Length > 0)
            {
                namespaceMap = namespaceMap.put(name.getPrefix(), name.getNamespaceUri());
            }
        }

        /// <summary>Add to this element and its descendants the bindings of the map whose prefixes they do not bind.</summary>
        internal void inheritNamespaces(NamespaceMap inherited)
        {
            foreach (NamespaceBinding b in inherited)
            {
                if (namespaceMap.getNamespaceUri(b.getPrefix()) == null)
                {
                    namespaceMap = namespaceMap.put(b.getPrefix(), b.getNamespaceUri());
                }
            }
            for (int i = 0; i < getNumberOfChildren(); i++)
            {
                (getChildAt(i) as ElementImpl)?.inheritNamespaces(inherited);
            }
        }

        /// <summary>A typed element and its typed ancestors become of type xs:anyType, as their content may no longer match their types.</summary>
        public override void removeTypeAnnotation()
        {
            if (type != null && type != Untyped.INSTANCE)
            {
                type = AnyType.INSTANCE;
                (getParent() as ElementImpl)?.removeTypeAnnotation();
            }
        }

        public override string getAttributeValue(NamespaceUri uri, string local) => attributeMap.getValue(uri, local);

        public override SequenceIterator iterateAttributeAxis(NodePredicate predicate)
        {
            List<NodeInfo> atts = new List<NodeInfo>(attributeMap.size());
            for (int i = 0; i < attributeMap.size(); i++)
            {
                atts.Add(new AttributeImpl(this, i));
            }
            return Navigator.filter(new Saxon.Hej.tree.iter.ListIterator.Of<NodeInfo>(atts), predicate);
        }

        public override NamespaceMap getAllNamespaces() => namespaceMap;

        /// <summary>The namespace URI bound to the prefix in scope here ("" meaning the default namespace if useDefault), or null if it is unbound.</summary>
        public NamespaceUri getURIForPrefix(string prefix, bool useDefault) => namespaceMap.getURIForPrefix(prefix, useDefault);

        /// <summary>The bindings that differ from those of the parent element, undeclarations (to the empty URI) included.</summary>
        public override NamespaceBinding[] getDeclaredNamespaces(NamespaceBinding[] buffer)
        {
            NamespaceMap inherited = getParent() is ElementImpl parent ? parent.getAllNamespaces() : NamespaceMap.emptyMap();
            List<NamespaceBinding> declared = new List<NamespaceBinding>();
            foreach (NamespaceBinding b in namespaceMap)
            {
                if (!b.getNamespaceUri().Equals(inherited.getNamespaceUri(b.getPrefix())))
                {
                    declared.Add(b);
                }
            }
            foreach (NamespaceBinding b in inherited)
            {
                if (namespaceMap.getNamespaceUri(b.getPrefix()) == null)
                {
                    declared.Add(new NamespaceBinding(b.getPrefix(), NamespaceUri.NULL));
                }
            }
            return declared.ToArray();
        }
    }
}
