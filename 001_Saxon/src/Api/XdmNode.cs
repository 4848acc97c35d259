namespace Saxon.Api
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Saxon.Ejava.util;
    using Saxon.Ejavax.xml.transform.stream;
    using Saxon.Hej;
    using Saxon.Hej.@event;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.om;
    using Saxon.Hej.serialize;
    using Type = Saxon.Hej.type.Type;

    /// <summary>A node in the XDM data model, wrapping a node of any of the engine's tree models.</summary>
    [Serializable]
    public sealed class XdmNode : XdmItem
    {
        internal XdmNode(NodeInfo node) : base(node) { }

        /// <summary>The engine node this wraps.</summary>
        public NodeInfo Implementation => (NodeInfo)value;

        public XdmNodeKind NodeKind
        {
            get
            {
                int kind = Implementation.getNodeKind();
                switch (kind)
                {
                    case Type.DOCUMENT: return XdmNodeKind.Document;
                    case Type.ELEMENT: return XdmNodeKind.Element;
                    case Type.ATTRIBUTE: return XdmNodeKind.Attribute;
                    case Type.TEXT: return XdmNodeKind.Text;
                    case Type.COMMENT: return XdmNodeKind.Comment;
                    case Type.PROCESSING_INSTRUCTION: return XdmNodeKind.ProcessingInstruction;
                    case Type.NAMESPACE: return XdmNodeKind.Namespace;
                    default: throw new InvalidOperationException("Unknown node kind " + kind);
                }
            }
        }

        /// <summary>
        /// The name of the node: null for document, text and comment nodes; for a namespace node the
        /// prefix, for a processing instruction the target, in no namespace.
        /// </summary>
        public QName NodeName
        {
            get
            {
                NodeInfo node = Implementation;
                string local = node.getLocalPart();
                return string.IsNullOrEmpty(local) ? null : new QName(node.getQName());
            }
        }

        /// <summary>The string value of the node, as defined by the fn:string function.</summary>
        public string StringValue => Implementation.getStringValue();

        /// <summary>The parent node, or null for a node with no parent.</summary>
        public XdmNode Parent
        {
            get
            {
                NodeInfo parent = (NodeInfo)Implementation.getParent();
                return parent == null ? null : new XdmNode(parent);
            }
        }

        /// <summary>The base URI of the node, or null if it has none.</summary>
        public Uri BaseUri
        {
            get
            {
                string b = Implementation.getBaseURI();
                return string.IsNullOrEmpty(b) ? null : new Uri(b);
            }
        }

        /// <summary>The node serialized as XML, without an XML declaration or indentation.</summary>
        public string OuterXml
        {
            get
            {
                NodeInfo node = Implementation;
                Configuration config = node.getConfiguration();
                Properties props = new Properties();
                props.setProperty("method", "xml");
                props.setProperty("omit-xml-declaration", "yes");
                props.setProperty("indent", "no");
                StringWriter sw = new StringWriter();
                Receiver r = config.getSerializerFactory().getReceiver(new StreamResult(sw), new SerializationProperties(props), config.makePipelineConfiguration());
                r.open();
                node.copy(r, CopyOptions.ALL_NAMESPACES, Loc.NONE);
                r.close();
                return sw.ToString();
            }
        }

        /// <summary>The string value of an attribute of this element, or null if it has no such attribute.</summary>
        public string GetAttributeValue(QName name) =>
            Implementation.getAttributeValue(name.NamespaceUri, name.LocalName);

        /// <summary>The children of the node, in document order.</summary>
        public IEnumerable<XdmNode> Children() => Children(null);

        /// <summary>The children of the node that satisfy a condition, in document order.</summary>
        public IEnumerable<XdmNode> Children(Predicate<XdmNode> filter)
        {
            SequenceIterator kids = Implementation.iterateChildAxis(null);
            for (Item kid; (kid = kids.next()) != null;)
            {
                XdmNode child = new XdmNode((NodeInfo)kid);
                if (filter == null || filter(child))
                {
                    yield return child;
                }
            }
        }

        /// <summary>The nodes reached from this node along an axis, each an <c>XdmNode</c>, in axis order.</summary>
        public IEnumerator<XdmNode> EnumerateAxis(XdmAxis axis)
        {
            NodeInfo node = Implementation;
            SequenceIterator iter;
            switch (axis)
            {
                case XdmAxis.Ancestor: iter = node.iterateAncestorAxis(null); break;
                case XdmAxis.AncestorOrSelf: iter = node.iterateAncestorOrSelfAxis(null); break;
                case XdmAxis.Attribute: iter = node.iterateAttributeAxis(null); break;
                case XdmAxis.Child: iter = node.iterateChildAxis(null); break;
                case XdmAxis.Descendant: iter = node.iterateDescendantAxis(null); break;
                case XdmAxis.DescendantOrSelf: iter = node.iterateDescendantOrSelfAxis(null); break;
                case XdmAxis.Following: iter = node.iterateFollowingAxis(null); break;
                case XdmAxis.FollowingSibling: iter = node.iterateFollowingSiblingAxis(null); break;
                case XdmAxis.Parent: iter = node.iterateParentAxis(null); break;
                case XdmAxis.Preceding: iter = node.iteratePrecedingAxis(null); break;
                case XdmAxis.PrecedingSibling: iter = node.iteratePrecedingSiblingAxis(null); break;
                case XdmAxis.Self: iter = node.iterateSelfAxis(null); break;
                default: throw new ArgumentException("The " + axis + " axis is not supported");
            }
            return Nodes(iter);
        }

        private static IEnumerator<XdmNode> Nodes(SequenceIterator iter)
        {
            for (Item item; (item = iter.next()) != null;)
            {
                yield return new XdmNode((NodeInfo)item);
            }
        }
    }
}
