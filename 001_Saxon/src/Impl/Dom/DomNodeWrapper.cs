namespace Saxon.Impl.Dom
{
    using System.Collections.Generic;
    using System.Xml;
    using Saxon.Ejava.lang;
    using Saxon.Hej.om;
    using Saxon.Hej.tree.iter;
    using Saxon.Hej.tree.util;
    using Saxon.Hej.tree.wrapper;
    using Type = Saxon.Hej.type.Type;

    /// <summary>
    /// A node of a System.Xml DOM document seen as an XDM node. Namespace declaration attributes
    /// are namespaces, not attributes; the document type and XML declaration are not nodes, and
    /// whitespace-only text at document level is dropped.
    /// </summary>
    public class DomNodeWrapper : AbstractNodeWrapper, SiblingCountingNode
    {
        /// <summary>
        /// The namespace URI the DOM gives to xmlns and xmlns:p attributes; attributes in it are
        /// treated as namespace declarations.
        /// </summary>
        private const string XMLNS = "http://www.w3.org/2000/xmlns/";
        private readonly XmlNode node;
        private readonly int nodeKind;
        private readonly DomDocumentTree docTree;
        /// <summary>
        /// Filled on the first call to getAllNamespaces and cached on this wrapper.
        /// </summary>
        private NamespaceMap inScopeNamespaces;

        private DomNodeWrapper(XmlNode node, int nodeKind, DomDocumentTree docTree)
        {
            this.node = node;
            this.nodeKind = nodeKind;
            this.docTree = docTree;
            treeInfo = docTree;
        }

        /// <summary>The wrapper of a node of the tree's document (the tree's own root for the document node).</summary>
        public static DomNodeWrapper makeWrapper(XmlNode node, DomDocumentTree docTree)
        {
            // The document node maps to the tree's existing root wrapper rather than a new one.
            if (node is XmlDocument && docTree.getRootNode() is DomNodeWrapper root)
            {
                return root;
            }
            // CDATA and whitespace nodes become text nodes. Any other node type, such as an entity
            // reference, throws; childNodes keeps document type and XML declaration nodes out of
            // navigation.
            int kind = node.NodeType switch
            {
                XmlNodeType.Document => Type.DOCUMENT,
                XmlNodeType.Element => Type.ELEMENT,
                XmlNodeType.Attribute => Type.ATTRIBUTE,
                XmlNodeType.Text or XmlNodeType.CDATA or XmlNodeType.Whitespace or XmlNodeType.SignificantWhitespace => Type.TEXT,
                XmlNodeType.Comment => Type.COMMENT,
                XmlNodeType.ProcessingInstruction => Type.PROCESSING_INSTRUCTION,
                _ => throw new IllegalArgumentException("Unsupported node type in DOM tree: " + node.NodeType)
            };
            return new DomNodeWrapper(node, kind, docTree);
        }

        public override object getUnderlyingNode() => node;

        public override int getNodeKind() => nodeKind;

        /// <summary>
        /// Wrappers are made afresh on each navigation step, so identity rests on the underlying
        /// DOM node, not on the wrapper.
        /// </summary>
        public override bool Equals(object other) => other is DomNodeWrapper w && w.node == node;

        public override int GetHashCode() => node.GetHashCode();

        public override GNode getParent()
        {
            // A DOM attribute's ParentNode is null, so its owner element is used as the parent.
            XmlNode p = node is XmlAttribute a ? a.OwnerElement : node.ParentNode;
            return p == null ? null : makeWrapper(p, docTree);
        }

        /// <summary>
        /// A node of another implementation decides the order itself, and its answer is negated.
        /// </summary>
        public override int compareOrder(GNode other) =>
            other is SiblingCountingNode s ? Navigator.compareOrder(this, s) : -other.compareOrder(this);

        /// <summary>
        /// A document's value is its document element's text, or "" when there is none.
        /// </summary>
        public override string getStringValue() => nodeKind switch
        {
            Type.DOCUMENT => ((XmlDocument)node).DocumentElement?.InnerText ?? "",
            Type.ELEMENT => node.InnerText,
            _ => node.Value ?? ""
        };

        public override string getLocalPart() => nodeKind switch
        {
            Type.ELEMENT or Type.ATTRIBUTE => node.LocalName,
            Type.PROCESSING_INSTRUCTION => node.Name,
            _ => ""
        };

        public override NamespaceUri getNamespaceUri() =>
            nodeKind == Type.ELEMENT || nodeKind == Type.ATTRIBUTE ? NamespaceUri.of(node.NamespaceURI) : NamespaceUri.NULL;

        public override string getPrefix() => nodeKind == Type.ELEMENT || nodeKind == Type.ATTRIBUTE ? node.Prefix : "";

        /// <summary>
        /// Null when the element has no such attribute or this node is not an element.
        /// </summary>
        public override string getAttributeValue(NamespaceUri uri, string local) =>
            node is XmlElement e ? e.GetAttributeNode(local, uri.ToString())?.Value : null;

        /// <summary>
        /// Counts only XDM children, so a document holding just a doctype and whitespace has none.
        /// </summary>
        public override bool hasChildNodes() => (nodeKind == Type.DOCUMENT || nodeKind == Type.ELEMENT) && children().Count > 0;

        public override void generateId(StringBuilder buffer)
        {
            Navigator.appendSequentialKey(this, buffer, true);
        }

        public int getSiblingPosition()
        {
            // Positions are counted in the same filtered lists that iteration uses, so Navigator's
            // document order agrees with axis order; namespace declarations take no attribute
            // position.
            if (node is XmlAttribute a)
            {
                return attributes(a.OwnerElement).IndexOf(a);
            }
            return node.ParentNode == null ? 0 : childNodes(node.ParentNode).IndexOf(node);
        }

        private static bool isNamespaceDeclaration(XmlAttribute a) => a.NamespaceURI == XMLNS;

        private static List<XmlNode> attributes(XmlElement e)
        {
            List<XmlNode> list = new List<XmlNode>();
            foreach (XmlAttribute a in e.Attributes)
            {
                if (!isNamespaceDeclaration(a))
                {
                    list.Add(a);
                }
            }
            return list;
        }

        /// <summary>The children that are XDM nodes.</summary>
        private static List<XmlNode> childNodes(XmlNode parent)
        {
            List<XmlNode> list = new List<XmlNode>();
            foreach (XmlNode c in parent.ChildNodes)
            {
                switch (c.NodeType)
                {
                    case XmlNodeType.DocumentType:
                    case XmlNodeType.XmlDeclaration:
                        continue;
                    // Whitespace-only text directly under the document is dropped; inside elements
                    // it is kept.
                    case XmlNodeType.Text:
                    case XmlNodeType.Whitespace:
                    case XmlNodeType.SignificantWhitespace:
                        if (parent is XmlDocument && Saxon.Hej.value.Whitespace.isAllWhite(Saxon.Hej.str.StringView.of(c.Value)))
                        {
                            continue;
                        }
                        break;
                }
                list.Add(c);
            }
            return list;
        }

        private List<XmlNode> children() => childNodes(node);

        private SequenceIterator wrapAll(List<XmlNode> nodes, NodePredicate nodeTest)
        {
            List<NodeInfo> list = new List<NodeInfo>(nodes.Count);
            foreach (XmlNode n in nodes)
            {
                NodeInfo w = makeWrapper(n, docTree);
                if (nodeTest.test(w))
                {
                    list.Add(w);
                }
            }
            return new ListIterator.Of<NodeInfo>(list);
        }

        protected internal override SequenceIterator iterateAttributes(NodePredicate nodeTest) =>
            node is XmlElement e ? wrapAll(attributes(e), nodeTest) : EmptyIterator.INSTANCE;

        protected internal override SequenceIterator iterateChildren(NodePredicate nodeTest) =>
            nodeKind == Type.DOCUMENT || nodeKind == Type.ELEMENT ? wrapAll(children(), nodeTest) : EmptyIterator.INSTANCE;

        protected internal override SequenceIterator iterateSiblings(NodePredicate nodeTest, bool forwards)
        {
            // Attributes have no siblings, and neither does a node without a parent.
            if (nodeKind == Type.ATTRIBUTE || node.ParentNode == null)
            {
                return EmptyIterator.INSTANCE;
            }
            List<XmlNode> siblings = childNodes(node.ParentNode);
            int pos = siblings.IndexOf(node);
            // Example: siblings a, b, c, d and this node c: forwards gives d; backwards gives b,
            // a, nearest first.
            List<XmlNode> selected = forwards ? siblings.GetRange(pos + 1, siblings.Count - pos - 1) : siblings.GetRange(0, pos);
            if (!forwards)
            {
                selected.Reverse();
            }
            return wrapAll(selected, nodeTest);
        }

        public override NamespaceBinding[] getDeclaredNamespaces(NamespaceBinding[] buffer)
        {
            // Always a new array holding only this element's own declarations; empty for other
            // node kinds.
            List<NamespaceBinding> list = new List<NamespaceBinding>();
            if (node is XmlElement e)
            {
                foreach (XmlAttribute a in e.Attributes)
                {
                    if (isNamespaceDeclaration(a))
                    {
                        // xmlns:p declares prefix p; a plain xmlns declares the default namespace,
                        // with prefix "".
                        list.Add(new NamespaceBinding(a.Prefix == "xmlns" ? a.LocalName : "", NamespaceUri.of(a.Value)));
                    }
                }
            }
            return list.ToArray();
        }

        /// <summary>The parent's namespaces with this element's declarations, and the namespaces of its own and its attributes' names.</summary>
        public override NamespaceMap getAllNamespaces()
        {
            if (!(node is XmlElement e))
            {
                return null;
            }
            if (inScopeNamespaces == null)
            {
                // Built on the parent element's map, itself cached; an element whose parent is the
                // document starts from an empty map.
                NamespaceMap map = e.ParentNode is XmlElement ? ((NodeInfo)getParent()).getAllNamespaces() : NamespaceMap.emptyMap();
                foreach (NamespaceBinding b in getDeclaredNamespaces(null))
                {
                    // A declaration with an empty URI, such as xmlns="", removes the binding.
                    map = b.getNamespaceUri().isEmpty() ? map.remove(b.getPrefix()) : map.put(b.getPrefix(), b.getNamespaceUri());
                }
                // DOM names can carry namespaces with no declaration attribute, so the element's
                // name and prefixed attribute names are bound too. Unprefixed attributes are in no
                // namespace and add nothing.
                map = bindName(map, e.Prefix, e.NamespaceURI);
                foreach (XmlAttribute a in e.Attributes)
                {
                    if (!isNamespaceDeclaration(a) && a.Prefix.Length > 0)
                    {
                        map = bindName(map, a.Prefix, a.NamespaceURI);
                    }
                }
                inScopeNamespaces = map;
            }
            return inScopeNamespaces;
        }

        /// <summary>
        /// No binding for an empty URI, and none when the prefix already maps to that URI.
        /// </summary>
        private static NamespaceMap bindName(NamespaceMap map, string prefix, string uri) =>
            uri.Length == 0 || NamespaceUri.of(uri).Equals(map.getNamespaceUri(prefix)) ? map : map.put(prefix, NamespaceUri.of(uri));
    }
}
