using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using Saxon.Api.Support;
using Saxon.Ejava;
using Saxon.Ejava.lang;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.pattern.nodetest;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;
using Saxon.Hej.tree.iter;
using Saxon.Hej.tree.util;
using Saxon.Hej.tree.wrapper;
using Saxon.Hej.type;
using Saxon.Impl.DataModel;
using Saxon.Hej.str;
// ReSharper disable All


using XElement = System.Xml.Linq.XElement;
using XNamespace = System.Xml.Linq.XNamespace;
using Type = Saxon.Hej.type.Type;

namespace Saxon.Impl.XDoc;

/**
 * A node in the XML parse tree representing a child of a document node<p>
 * Note: Saxon doesn't instantiate child nodes unless it needs to. A child node has a pointer to its parent node,
 * and to its owning Document. The node number (which provides the document order semantics) is held only
 * in the transient instance of the object that represents the node at a particular moment.
 */


public class XNodeWrapper : AbstractNodeWrapper, SiblingCountingNode
{
    

    private XNode node;
    private short nodeKind;
    
    private XNodeWrapper parent;
    private XDocumentTree docTree;
    /// <summary>
    /// This caches the in-scope namespaces, filled on the first getAllNamespaces call and reused
    /// after that.
    /// </summary>
    private NamespaceMap inScopeNamespaces;
    /// <summary>
    /// Sibling position supplied by the factory; -1 when the node is wrapped without a known
    /// parent.
    /// </summary>
    private int index;
        
    /// <summary>
    /// Matches only the four XML whitespace characters, and also the empty string.
    /// </summary>
    private static readonly Regex ALL_WHITE = new Regex("^[\\x20\\x09\\x0A\\x0D]*$");

    /// <summary>
    /// Filter for document-level children. A DOCTYPE is not an XDM node, and whitespace-only text
    /// outside the root element is dropped. Other text at document level is kept.
    /// </summary>
    private static readonly Predicate<XNode> docChildren = (child) => {
        if (child.NodeType == XmlNodeType.DocumentType) {
            return false;
        }
        if (child.NodeType == XmlNodeType.Text) {
            // omit an all-whitespace text node appearing in the prolog or epilog
            return !ALL_WHITE.IsMatch(((XText) child).Value);
        }
        return true;
    };
    
        /// <summary>
        /// nodeKind and docTree are set only by makeWrapper, so wrappers must be built through it.
        /// </summary>
        private XNodeWrapper(XNode node, XNodeWrapper parent, int index) {
            this.node = node;
            this.parent = parent;
            this.index = index;
        }

        /**
         * Factory method to wrap a node with a wrapper that implements the Saxon
         * NodeInfo interface.
         *
         * @param node The node to be wrapped. This must not be null.
         * @param docTree The document tree containing the node. This must not be null.
         * @return The wrapping NodeInfo object
         */

        protected internal static XNodeWrapper makeWrapper(XNode node, XDocumentTree docTree)
        {
            // Both checks come first because the four-argument overload dereferences node and
            // docTree without checking.
            if (node == null) {
                throw new NullPointerException("NodeWrapper#makeWrapper: Node must not be null");
            }
            if (docTree == null) {
                throw new NullPointerException("NodeWrapper#makeWrapper: DocumentWrapper must not be null");
            }
            // With no parent and index -1, the parent is found later in getParent when first asked
            // for.
            return makeWrapper(node, docTree, null, -1);
        }

        /**
         * Factory method to wrap a node with a wrapper that implements the Saxon
         * NodeInfo interface.
         *
         * @param node    The node to be wrapped. If this node is a document node, wrapping
         *                takes place only if there is no existing wrapper. This node must not be null.
         * @param docTree The document tree containing the node. This must not be null.
         * @param parent  The NodeInfo that wraps the parent node of the node to be constructed
         * @param index   Position of this node among its siblings
         * @return The wrapping NodeInfo object
         */

        protected internal static XNodeWrapper makeWrapper(XNode node, XDocumentTree docTree, 
            XNodeWrapper parent, int index)
        {
            XNodeWrapper wrapper;
            var nodeType = node.NodeType;
            switch (nodeType)
            {
                case XmlNodeType.Document:
                    // One document tree has only one document node, so if the tree
                    // already has a wrapper for its root, that wrapper is reused.
                    wrapper = (XNodeWrapper) docTree.getRootNode();
                    if (wrapper == null)
                    {
                        wrapper = new XNodeWrapper(node, parent, index);
                        wrapper.nodeKind = Type.DOCUMENT;
                    }

                    break;
                case XmlNodeType.Element:
                    wrapper = new XNodeWrapper(node, parent, index);
                    wrapper.nodeKind = Type.ELEMENT;
                    break;
                case XmlNodeType.Text:
                case XmlNodeType.CDATA:
                case XmlNodeType.Whitespace:
                case XmlNodeType.SignificantWhitespace:
                    wrapper = new XNodeWrapper(node, parent, index);
                    wrapper.nodeKind = Type.TEXT;
                    break;
                case XmlNodeType.Comment:
                    wrapper = new XNodeWrapper(node, parent, index);
                    wrapper.nodeKind = Type.COMMENT;
                    break;
                case XmlNodeType.ProcessingInstruction:
                    wrapper = new XNodeWrapper(node, parent, index);
                    wrapper.nodeKind = Type.PROCESSING_INSTRUCTION;
                    break;
                // A DOCTYPE cannot be wrapped; the child and sibling axes remove it with
                // docChildren before reaching here.
                default:
                    throw new IllegalArgumentException("Unsupported node type in LINQ tree! " + node.NodeType.ToString() +
                                                       " instance " + node.ToString());
            }


            // docTree serves both as the owning document tree and as this node's TreeInfo.
            wrapper.docTree = docTree;
            wrapper.treeInfo = docTree;
            return wrapper;
        }

        public override string getSystemId()
        {
            return docTree.getSystemId();
        }

        // NAVIGATION METHODS

        /**
         * Return the underlying XNode
         *
         * @return the underlying XNode
         */
        public override object getUnderlyingNode()
        {
            return node;
        }

        /**
         * Return the kind of node.
         *
         * @return one of the values {@link Type#ELEMENT}, {@link Type#TEXT}, {@link Type#ATTRIBUTE},
         * {@link Type#DOCUMENT},{@link Type#COMMENT}, {@link Type#PROCESSING_INSTRUCTION},
         */
        public override int getNodeKind()
        {
            return nodeKind;
        }

        /**
         * Determine whether this is the same node as another node
         * @param other the node to be compared with this node
         * @return true if this NodeInfo object and the supplied NodeInfo object represent
         * the same node in the tree.
         */

        public override bool Equals(Object other)
        {
            // Identity is the underlying XNode reference, so two wrappers made separately for the
            // same node compare equal.
            return other is XNodeWrapper && node == ((XNodeWrapper) other).node;
        }

        /**
         * Returns a hash code value for the object.
         */

        public override int GetHashCode()
        {
            // The hash is taken from the same string generateId produces, so equal wrappers of one
            // node hash alike.
            var buffer = new StringBuilder(64);
            generateId(buffer);
            return buffer.ToString().GetHashCode();
        }

        /**
         * Compare two nodes in document order.
         * 
         * @param other The node to be compared with this node
         * @return -1 if this node precedes the other node, +1 if it follows the other
         *         node, or 0 if they are the same node. (In this case, isSameNode() will always
         *         return true, and the two nodes will produce the same result for generateId())
         */
        public override int compareOrder(GNode other)
        {
            if (other is XNodeWrapper) {
                // LINQ's document order comparer is used between two wrappers. It throws
                // InvalidOperationException for nodes that share no common ancestor.
                return XNode.DocumentOrderComparer.Compare(node, ((XNodeWrapper) other).node);
            }
            // For other node kinds the comparison is delegated and negated. For example, if the
            // other node reports +1 against this one, this returns -1.
            return -other.compareOrder(this);
        }

        /**
         * Get the string value of a given node (without any stripping of whitespace)
         *
         * @return the String Value of the node, as defined in the XPath data
         *         model.
         * @return the string-value of the node, or null if the node has no string value.
         */

        public override string getStringValue()
        {
            switch (nodeKind) {
                case Type.DOCUMENT:
                    // A document without a root element has an empty string value. Otherwise the
                    // value is the root element's text only, so comments and PIs outside it are
                    // not included.
                    var rootElem = ((XDocument)node).Root;
                    if (rootElem != null)
                    {
                        return rootElem.Value;
                    }

                    return "";
                case Type.ELEMENT: {
                    // return the text content of the element as the value
                    return ((XElement)node).Value;
                }
                case Type.TEXT:
                    return ((XText)node).Value;
                case Type.COMMENT:
                    return ((XComment)node).Value;
                case Type.PROCESSING_INSTRUCTION:
                    // The string value of a PI is its data, without the target.
                    return ((XProcessingInstruction)node).Data;
                default:
                    return "";
            }
        }

        public override UnicodeString getUnicodeStringValue()
        {
            return StringView.of(getStringValue());
        }

        /*@Nullable*/
        public override string getLocalPart()
        {
            var nt =   node.NodeType;
            switch (nt) {
                case XmlNodeType.Element:
                    return ((XElement)node).Name.LocalName;
                case XmlNodeType.ProcessingInstruction:
                    return ((XProcessingInstruction)node).Target;
                default:
                    return "";
            }
        }

        public override string getURI()
        {
            if (node is XElement elem)
            {
                var ns = elem.Name.Namespace;
                return ns == XNamespace.None ? "" : ns.NamespaceName;
            }

            // All other node types have no namespace
            return "";
        }

        public override NamespaceUri getNamespaceUri() 
        {
            return NamespaceUri.of(getURI());
        }

        public override string getPrefix()
        {
            if (node is XElement elem)
            {
                var nameElem = elem.Name;
                var ns = nameElem.Namespace;
                // GetPrefixOfNamespace gives null when no prefix is bound, which is reported as an
                // unprefixed name.
                return elem.GetPrefixOfNamespace(ns) ?? "";
            }

            return "";
        }

        public override string getDisplayName()
        {
            switch (node) {
                case XElement _: {
                    string prefix = getPrefix();
                    // For example, prefix "x" and local part "a" give "x:a".
                    return prefix == "" ? getLocalPart() : prefix + ":" + getLocalPart();
                }
                case XProcessingInstruction processingInstruction:
                    return processingInstruction.Target;
                default:
                    return "";
            }
        }

        /*@Nullable*/
        public override NodeInfo getParent()
        {
            if (node is XDocument) {
                return null;
            }
            
            
            if (parent == null) {
                XNode elParent = this.node.Parent;
                // XNode.Parent is only ever an element, so it is null for top-level children of a
                // document. Those report the tree's root as parent.
                if (elParent == null) {
                    return docTree.root;
                } else {
                    // The parent wrapper is built once and cached in this wrapper.
                    parent = makeWrapper(elParent, docTree);
                }
            }

            return parent;
        }

        /**
         * Get all the attribute nodes for a given element
         * @return an iterator over the attribute nodes
         */
        protected internal override SequenceIterator iterateAttributes(NodePredicate nodeTest)
        {
            if (node is XElement elem) {
                // The attributes of an element include its namespace declarations,
                // so we have to go through the attributes checking for them.
 
                IList<NodeInfo> attributes = new List<NodeInfo>();
                int index = 0;
                foreach (XAttribute curAtt in elem.Attributes()) {
                    // xmlns attributes are namespace nodes in XDM, not attributes, so they never
                    // reach the node test.
                    if (curAtt.IsNamespaceDeclaration) {
                        // skip namespace declaration attributes on element
                        continue;
                    }
                    XAttributeWrapper attWrapper = new XAttributeWrapper(curAtt, this, index++);
                    NodeInfo attribute = attWrapper;
                    if (nodeTest.test(attribute)) {
                        attributes.Add(attribute);
                    }
                }

                return new ListIterator.Of<NodeInfo>(attributes);
            }

            return EmptyIterator.INSTANCE;
        }

        private bool isElementOnly(NodePredicate predicate) {
            return Navigator.getPotentialNodeKinds(predicate) == UType.ELEMENT;
        }

        /**
         * Get all the child nodes for a given parent node
         * @return an AxisIterator over the child nodes
         */
        protected internal override SequenceIterator iterateChildren(NodePredicate nodeTest)
        {
            if (node is XContainer) {
                XContainer container = (XContainer) node;
                // When the test can only match elements, Elements() skips text, comments and PIs
                // before any wrapper is made.
                IEnumerator<XNode> iterator = isElementOnly(nodeTest) ? container.Elements().GetEnumerator() : container.Nodes().GetEnumerator();

                var documentNode = this.node as XDocument; // if true, skip (will never match XmlTypeTest)
                // At document level the DOCTYPE and whitespace-only text are removed. The
                // element-only enumerator already excludes them.
                if (documentNode != null && !isElementOnly(nodeTest)) {
                    iterator = new FilterEnumerator<XNode>(iterator, docChildren);
                }
                // Children are numbered from 0 in the order they are enumerated after filtering.
                int index = 0;
                SequenceIterator axisIterator = new AxisIteratorOverEnumerator<XNode>(
                    iterator, xNode => makeWrapper((XNode)xNode, docTree, this, index++));
                // AnyGNode.TEST matches every node, so the filter is skipped for it.
                if (nodeTest != AnyGNode.TEST) {
                    axisIterator = Navigator.filter(axisIterator, nodeTest);
                }
                return axisIterator;
            } 
            return EmptyIterator.INSTANCE;
        }

        /**
         * Get all the following or preceding siblings of a node
         * @param nodeTest
         * @param forwards true if the required axis is following-sibling, false if it is preceding-sibling
         * @return an iterator over the selected nodes
         */
        
        protected internal override SequenceIterator iterateSiblings(NodePredicate nodeTest, bool forwards)
        {
            SequenceIterator iterator;
            // Siblings at document level are filtered with docChildren, as the child axis is, so
            // the DOCTYPE and whitespace-only text are passed over.
            if (getParent().getNodeKind() == Type.DOCUMENT) {
                // in a DOM implementation, this could be one of many possible "roots" (e.g. PI and comments)
                if (forwards) {
                    iterator = new IncrementalIterator(this, n => {
                        XNode candidate = ((XNodeWrapper) n).node;
                        do {
                            candidate = candidate.NextNode; // the "naked" core next()
                        } while (candidate != null && !docChildren(candidate));
                        if (candidate != null) {
                            return makeWrapper(candidate, docTree, parent, index + 1);
                        }
                        return null;
                    });
                } else {
                    iterator = new IncrementalIterator(this, n => {
                        XNode candidate = ((XNodeWrapper) n).node;
                        do {
                            candidate = candidate.PreviousNode; // the "naked" core previous()
                        } while (candidate != null && !docChildren(candidate));
                        if (candidate != null) {
                            return makeWrapper(candidate, docTree, parent, index+1);
                        }
                        return null;
                    });
                }
            } else {
                if (forwards) {
                    iterator = new IncrementalIterator(this, n => {
                        // NextNode is null past the last sibling, which ends the iteration.
                        XNode candidate = ((XNodeWrapper) n).node.NextNode; // the "naked" core next()
                        if (candidate != null) {
                            return makeWrapper(candidate, docTree, parent, index + 1);
                        }
                        return null;
                    });
                } else {
                    iterator = new IncrementalIterator(this, n => {
                        XNode candidate = ((XNodeWrapper) n).node.PreviousNode; // the "naked" core previous()
                        if (candidate != null) {
                            return makeWrapper(candidate, docTree, parent, index + 1);
                        }
                        return null;
                    });
                }
            }
            if (nodeTest != AnyGNode.TEST) {
                iterator = Navigator.filter(iterator, nodeTest);
            }
            return iterator;
        }

        /**
         * Return an iteration over the nodes reached by the given axis from this node
         *
         * @return a SequenceIterator that scans the nodes reached by the axis in turn.
         */
        protected override SequenceIterator iterateDescendants(NodePredicate nodeTest, bool includeSelf)
        {
            SequenceIterator basis = new Navigator.DescendantIterator(this, includeSelf, true);
            if (nodeTest != AnyGNode.TEST) {
                basis = Navigator.filter(basis, nodeTest);
            }
            return basis;
        }

        /**
         * Get an attribute value given the name.
         * @param uri   The namespace uri of the attribute name. No prefix is needed.
         * @param local The local part of the attribute name.
         * @return the attribute value if it exists or null if it does not exist.
         */
        /*@Nullable*/
        public override string getAttributeValue(NamespaceUri uri, String local)
        {
            if (node is XElement elem) {
                // An empty URI maps to XNamespace.None so that attributes in no namespace are
                // found. ns + local forms the XName to look up.
                XNamespace ns = (uri.ToString() == "") ? XNamespace.None : uri.ToString();
                var atts = elem.Attribute(ns + local);
                return atts?.Value;
            }
           
            return null;
        }

        /**
         * Return an enumeration of all the namespaces that are defined on this element only.
         *
         * @return an empty array if there are no namespaces defined on this element; otherwise an
         *         array of namespace codes.
         * @param buffer Must be supplied as an empty array, or an array populated with
         *               namespace codes; if an empty array is supplied, it will be extended if necessary
         *               to hold all the namespaces
         */

        /*@NotNull*/
        public override NamespaceBinding[] getDeclaredNamespaces(NamespaceBinding[] buffer)
        {
            if (node is XElement elem) {
                int count = 0;
                foreach (XAttribute att in elem.Attributes())
                {
                    if (att.IsNamespaceDeclaration) {
                        count++;
                    }
                }

                if (count > 0)
                {
                    var count2 = 0;
                    NamespaceBinding[] namespaceDeclarations = new NamespaceBinding[count];
                    
                    foreach (XAttribute att in elem.Attributes())
                    {
                        if (att.IsNamespaceDeclaration) {
                                // A default declaration has local name "xmlns" and maps to the
                                // empty prefix. xmlns:p has local name "p".
                                var prefix = att.Name.LocalName == "xmlns" ? "" : att.Name.LocalName;
                                namespaceDeclarations[count2++] = 
                                    new NamespaceBinding(prefix, NamespaceUri.of(att.Value));
                        }
                    }
                    return namespaceDeclarations;
                } else {
                    return System.Array.Empty<NamespaceBinding>();
                }
            } 
            return System.Array.Empty<NamespaceBinding>();
        }

        /**
         * Get all namespace bindings that are in-scope for this node.
         *
         * @return an iterator over the namespace bindings; the default namepace
         *         binding is included if there is one. No other tree navigation is permitted while this iterator
         *         is active. The strings returned as namespace prefixes and URIs may or may not be interned
         *         and should therefore be compared using equals() rather than ==.
         */
        /*@Nullable*/
        public override NamespaceMap getAllNamespaces() {
            if (node is XElement elem) {

                if (inScopeNamespaces != null) {
                    return inScopeNamespaces;
                }

                // The map starts from the parent element's in-scope map, recursing up to the
                // outermost element. A document parent contributes nothing.
                var allNamespaces = getParent() is NodeInfo nodeInfo && nodeInfo.getNodeKind() == Type.ELEMENT ? 
                    nodeInfo.getAllNamespaces() : NamespaceMap.emptyMap();

                // A prefixed declaration also sets this flag, because its name is in the xmlns
                // namespace. The second pass skips declarations, so only namespaced attributes are
                // bound there.
                var nonNullNsAtts = false;

                // declarations in the node itself.
                foreach (var att in elem.Attributes()==null ? (IEnumerable<XAttribute>)(new List<XAttribute>()) : elem.Attributes()) {
                    if (att.IsNamespaceDeclaration) {
                        if (att.Name.LocalName == "xmlns") {
                            allNamespaces = allNamespaces.bind("", NamespaceUri.of(att.Value));
                        } else {
                            allNamespaces = allNamespaces.bind(att.Name.LocalName, NamespaceUri.of(att.Value));
                        }
                    }
                    if (att.Name.Namespace != XNamespace.None) {
                        nonNullNsAtts = true;
                    }
                }
                
                // the namespace of the element itself
                XNamespace elementNs = elem.Name.Namespace;
                // A LINQ element can be named in a namespace with no xmlns attribute anywhere in
                // the tree. Binding it here keeps the map consistent with the element's own name.
                // For example, an undeclared "{u}a" binds the empty prefix to u.
                if (elementNs != XNamespace.None) {
                    var prefix = elem.GetPrefixOfNamespace(elementNs);
                    if (prefix == null) {
                        prefix = "";
                    }
                    if (allNamespaces.getNamespaceUri(prefix) != NamespaceUri.of(elementNs.NamespaceName)) {
                        allNamespaces = allNamespaces.put(prefix, NamespaceUri.of(elementNs.NamespaceName));
                    }
                }

                if (nonNullNsAtts) {
                    foreach (XAttribute att in elem.Attributes()) {
                        if (att.Name.Namespace != XNamespace.None && !(att.IsNamespaceDeclaration)) {
                            // Each namespaced attribute's URI is bound under the prefix in scope
                            // for it, unless that prefix already maps to the same URI.
                            String prefix = elem.GetPrefixOfNamespace(att.Name.Namespace);
                            if (prefix != null && allNamespaces.getNamespaceUri(prefix) != NamespaceUri.of(att.Name.Namespace.NamespaceName)) {
                                allNamespaces = allNamespaces.put(prefix, NamespaceUri.of(att.Name.Namespace.NamespaceName));
                            }
                        }
                    }
                }

                inScopeNamespaces = allNamespaces;
                return allNamespaces;
            }
            
            // Only elements have in-scope namespaces here; every other kind gives null.
            return null;
        }

        /**
         * Determine whether the node has any children.
         *
         * @return <code>true</code> if the node has one or more children
         */

        public override bool hasChildNodes()
        {
            var doc = node as XDocument;
            if (doc != null)
            {
                // A document always reports children, even one with no root element.
                return true;
            }
            
            var el = node as XElement;
            if (el != null)
            {
                // Only documents and elements can have children; text, comment and PI wrappers
                // always give false.
                return el.FirstNode != null;
            }

            return false;
        }

        /**
         * Get a character string that uniquely identifies this node
         * @param buffer to contain a string that uniquely identifies this node, across all
         * documents.
         */

        public override void generateId(StringBuilder buffer)
        {
            Navigator.appendSequentialKey(this, buffer, true);
        }

        /**
         * Copy this node to a given outputter
         */

        public override void copy(Receiver @out, int copyOptions, Location locationId) {
            Receiver r = new NamespaceReducer(@out);
            Navigator.copy(this, r, copyOptions, locationId);
        }

        /**
         * Return the index position of this node among its siblings.
         */

        public int getSiblingPosition()
        {
            // This walks every preceding sibling on each call, so the cost grows with position.
            // Counting is 0-based: the third child gives 2.
            return node.NodesBeforeSelf().Count();
        }
}
