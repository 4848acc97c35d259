namespace Saxon.Impl.Dom;
using System;


using System.Collections.Generic;

using System.Linq;



using AngleSharp.Dom;

using Saxon.Hej;

using Saxon.Hej.@event;

using Saxon.Hej.expr;


using Saxon.Hej.ma.arrays;

using Saxon.Hej.ma.map;

using Saxon.Hej.om;

using Saxon.Hej.pattern;

using Saxon.Hej.pattern.nodetest;

using Saxon.Hej.s9api;

using Saxon.Hej.str;

using Saxon.Hej.trans;

using Saxon.Hej.tree.iter;

using Saxon.Hej.tree.linked;

using Saxon.Hej.tree.util;

using Saxon.Hej.tree.wrapper;

using Saxon.Hej.type;

using Saxon.Hej.value;

using Saxon.Hej.z;

using Array = System.Array;

using AssertionError = Saxon.Ejava.lang.AssertionError;


using NullPointerException = Saxon.Ejava.lang.NullPointerException;

using StringBuilder = Saxon.Ejava.lang.StringBuilder;

using Type = Saxon.Hej.type.Type;

using Untyped = Saxon.Hej.type.Untyped;

using XPathException = Saxon.Hej.trans.XPathException;

using XPathParser = Saxon.Hej.expr.parser.XPathParser;

using XsltController = Saxon.Hej.trans.XsltController;



/// <summary>
/// Wraps an element, text or comment node. Any other DOM node kind is rejected by makeWrapper.
/// </summary>
public class HtmlNodeWrapper : AbstractNodeWrapper, HtmlContainerNodeWrapper, SiblingCountingNode
{
    private INode node;
    private short nodeKind;
    /// <summary>
    /// Null when the wrapper was made by the two-argument factory. getParent then resolves it from
    /// the DOM and caches it.
    /// </summary>
    private HtmlContainerNodeWrapper parent;
    private HtmlDocumentWrapper docWrapper;
    /// <summary>
    /// -1 means the position among siblings is unknown until getSiblingPosition computes it.
    /// </summary>
    private int index = -1;

    public static NamespaceMap XhtmlNamespaceMap;

    static HtmlNodeWrapper()
    {
        // The only binding is the empty prefix mapped to the XHTML namespace. getAllNamespaces
        // returns this map for every node.
        XhtmlNamespaceMap = new NamespaceMap().put("", NamespaceUri.XHTML);
    }

    /**
      * Private constructor
      */

    private HtmlNodeWrapper(INode node, HtmlContainerNodeWrapper parent, int index)
    {
        this.node = node;
        this.parent = parent;
        this.index = index;
    }

    /**
    * Factory method to wrap a DOM Node with a wrapper that implements the Saxon NodeInfo
    * interface.
    *
    * @param node          The DOM node to be wrapped. This must not be null.
    * @param docWrapper   The wrapper for the document node
    * @return The new wrapper for the supplied node
    */

    protected internal static HtmlNodeWrapper makeWrapper(INode node, HtmlDocumentWrapper docWrapper)
    {
        if (node == null)
        {
            throw new NullPointerException("HtmlNodeWrapper#makeWrapper: Node must not be null");
        }
        if (docWrapper == null)
        {
            throw new NullPointerException("HtmlNodeWrapper#makeWrapper: DocumentWrapper must not be null");
        }
        // With a null parent and position -1, both are worked out lazily when first asked for.
        return makeWrapper(node, docWrapper, null, -1);
    }

    /**
    * Factory method to wrap a DOM Node with a wrapper that implements the Saxon NodeInfo
    * interface.
    *
    * @param node          The DOM node to be wrapped. This must not be null.
    * @param docWrapper   The wrapper for the document node
    * @param parent      The wrapper for the container node
    * @param index       position among siblings
    * @return The new wrapper for the supplied node
    */

    protected internal static HtmlNodeWrapper makeWrapper(
      INode node, HtmlDocumentWrapper docWrapper, HtmlContainerNodeWrapper parent, int index)
    {
        HtmlNodeWrapper wrapper;
        switch (node.NodeType)
        {
            case NodeType.Element:
                {
                    wrapper = new HtmlNodeWrapper(node, parent, index);
                    wrapper.nodeKind = Type.ELEMENT;
                    break;
                }

            case NodeType.Text:
                {
                    wrapper = new HtmlNodeWrapper(node, parent, index);
                    wrapper.nodeKind = Type.TEXT;
                    break;
                }

            case NodeType.Comment:
                {
                    wrapper = new HtmlNodeWrapper(node, parent, index);
                    wrapper.nodeKind = Type.COMMENT;
                    break;
                }

            // Doctype and every other unlisted kind fall through to AssertionError, so callers
            // must filter those nodes out first, as the document's iterateChildren does for the
            // doctype.
            default:
                throw new AssertionError();
        }
        // treeInfo is shared with the document wrapper, so all nodes report the same system id and
        // configuration.
        wrapper.docWrapper = docWrapper;
        wrapper.treeInfo = docWrapper.treeInfo;
        return wrapper;
    }

    /**
    * Get the underlying DOM node
    */

    public override Object getUnderlyingNode()
    {
        return node;
    }

    public override int getNodeKind()
    {
        return nodeKind;
    }

    /**
      * Determine whether this node is the same node as another node
      *
      * @param other The node to be compared with this node
      * @return true if this NodeInfo object and the supplied NodeInfo object represent the same
      *         node in the tree.
      */

    public override bool Equals(Object other)
    {
        if (other is HtmlNodeWrapper)
        {
            // Identity is the underlying INode reference, regardless of which parent or position
            // the wrappers were created with.
            return node == ((HtmlNodeWrapper)other).node;
        }
        return false;
    }

    /**
    * The hashCode() method obeys the contract for hashCode(): that is, if two objects are equal
    * (represent the same node) then they must have the same hashCode()
    */

    public override int GetHashCode()
    {
        // The hash is derived from the generated identifier, so equal wrappers must generate the
        // same identifier.
        var sb = new StringBuilder(64);
        generateId(sb);
        return sb.ToString().GetHashCode();
    }

    /**
     * Get the document order position of this node relative to a sibling.
     */

    public override int compareOrder(GNode other)
    {

        if (other is SiblingCountingNode sibling)
        {
            return Navigator.compareOrder(this, sibling);
        }
        return -other.compareOrder(this);
    }

    /**
    * Return the string value of the node. The interpretation of this depends on the type
    * of node. For an element it is the accumulated character content of the element,
    * including descendant elements.
    *
    * @return the string value of the node
    */

    public override String getStringValue()
    {
        // The DOM's TextContent supplies the value for every wrapped kind. For an element it
        // concatenates all descendant text.
        return node.TextContent;
    }

    public override UnicodeString getUnicodeStringValue()
    {
        return StringView.tidy(node.TextContent);
    }

    /**
    * Get the local name of this node.
    *
    * @return The local name of this node.
    */

    public override String getLocalPart()
    {
        if (node.NodeType == NodeType.Element)
        {
            return ((IElement)node).LocalName;
        }
        return "";
    }

    /**
    * Get the URI part of the name of this node. This is the URI corresponding to the
    * prefix, or the URI of the default namespace if appropriate.
    *
    * @return The URI of the namespace of this node. Returns the empty string if
    * there is no namespace.
    */

    public override NamespaceUri getNamespaceUri()
    {
        // Non-elements get NamespaceUri.of applied to "".
        return NamespaceUri.of(getURI());
    }

    /**
    * Get the URI part of the name of this node. This is the URI corresponding to the
    * prefix, or the URI of the default namespace if appropriate.
    */

    public override String getURI()
    {
        if (node.NodeType == NodeType.Element)
        {
            return ((IElement)node).NamespaceUri;
        }
        return "";
    }

    /**
    * Get the prefix of the name of the node. This is defined only for elements and attributes.
    * If the node has no prefix, returns "".
    */

    public override String getPrefix()
    {
        return "";
    }

    /**
    * Get the display name of this node. For elements and attributes this is [prefix:]localname.
    * For unprefixed elements and attributes it is the same as the local name. For other nodes
    * it is the empty string.
    *
    * @return The display name of this node.
    *         For a node with no name, return an empty string.
    */

    public override String getDisplayName()
    {
        // Only elements have a name. It is reported without a prefix.
        if (nodeKind != Type.ELEMENT)
        {
            return "";
        }
        return getLocalPart();
    }

    /**
    * Get the NodeInfo object representing the parent of this node
    */

    public override NodeInfo getParent()
    {
        if (parent == null)
        {
            // A DOM node with no parent, or whose parent is the document node, is treated as a
            // child of the document wrapper. Otherwise its DOM parent is wrapped. Either way the
            // result is cached in parent.
            INode parentNode = node.Parent;
            return parentNode == null || parentNode.NodeType == NodeType.Document ? parent = docWrapper : parent = makeWrapper(parentNode, docWrapper);
        }
        else
        {
            return parent;
        }
    }

    /**
    * Return the system id of the document containing this node.
    *
    * @return the system id of the document
    */

    public override String getSystemId()
    {
        return ((GenericTreeInfo)getTreeInfo()).getSystemId();
    }

    public int getSiblingPosition()
    {
        if (index == -1)
        {
            // scan the siblings of this node to determine its position
            int i = 0;
            // Counts every preceding DOM sibling except a doctype, as the child axis numbers them. The
            // third child of a parent gets position 2.
            INode prev = node;
            while (true)
            {
                prev = prev.PreviousSibling;
                if (prev == null)
                {
                    index = i;
                    break;
                }
                else if (prev.NodeType != NodeType.DocumentType)
                {
                    i++;
                }
            }
        }
        return index;
    }

    /**
    * Return an iteration over all the nodes reachable by the given axis from this node
    *
    * @param nodeTest A pattern to be matched by the returned nodes
    */

    protected internal override SequenceIterator iterateAttributes(NodePredicate nodeTest)
    {
        // Valid only on elements, since the cast to IElement fails for text and comment nodes.
        List<NodeInfo> attributes = new List<NodeInfo>();
        int index = 0;
        foreach (IAttr attr in ((IElement)node).Attributes)
        {
            // Namespace declarations are not exposed as attributes and take up no position. For
            // class, xmlns, id the positions are class 0 and id 1.
            if (attr.Name == "xmlns" || attr.Name.StartsWith("xmlns:"))
            {
                // ignore xmlns attributes
                continue;
            }
            HtmlAttributeWrapper wrapper = HtmlAttributeWrapper.makeWrapper(attr, this, index++);
            if (nodeTest == null || nodeTest.test(wrapper))
            {
                attributes.Add(wrapper);
            }
        }
        return new ListIterator.Of<NodeInfo>(attributes);
    }

    /**
    * Return an iteration over all the nodes reachable by the given axis from this node
    *
    * @param nodeTest A pattern to be matched by the returned nodes; nodes
    *                 that do not match this pattern are not returned
    */

    protected internal override SequenceIterator iterateChildren(NodePredicate nodeTest)
    {
        if (!node.HasChildNodes)
        {
            return EmptyIterator.INSTANCE;
        }
        List<NodeInfo> children = new List<NodeInfo>();
        int index = 0;
        foreach (INode child in node.ChildNodes)
        {
            // Positions are assigned before the node test, so a filtered child keeps its place in
            // the full child order.
            HtmlNodeWrapper wrapper = makeWrapper(child, docWrapper, this, index++);
            if (nodeTest == null || nodeTest.test(wrapper))
            {
                children.Add(wrapper);
            }
        }
        return new ListIterator.Of<NodeInfo>(children);
    }

    /**
    * Return an iteration over all the nodes reachable by the given axis from this node
    *
    * @param nodeTest A pattern to be matched by the returned nodes; nodes
    *                 that do not match this pattern are not returned
    * @param forwards true if this is a forwards axis, false if it is a reverse axis
    */

    protected internal override SequenceIterator iterateSiblings(NodePredicate nodeTest, bool forwards)
    {
        List<NodeInfo> siblings = new List<NodeInfo>();
        // Starts at this node's own position and steps by one for each sibling kept. For a node at
        // position 3 the reverse axis yields 2, 1, 0.
        int index = getSiblingPosition();
        INode iterator = node;
        while (true)
        {
            iterator = forwards ? iterator.NextSibling : iterator.PreviousSibling;
            if (iterator == null)
            {
                return new ListIterator.Of<NodeInfo>(siblings);
            }
            if (iterator.NodeType == NodeType.DocumentType)
            {
                // A doctype sibling is skipped before wrapping and does not change the running
                // position.
                continue; // irrelevant for queries
            }
            // The parent is passed on as it stands, so it may still be null and resolved later by
            // each sibling.
            HtmlNodeWrapper wrapper = makeWrapper(iterator, docWrapper, parent,
                              forwards ? ++index : --index);
            if (nodeTest != null)
            {
                if (!nodeTest.test(wrapper))
                {
                    continue;
                }
            }
            siblings.Add(wrapper);
        }
    }

    /**
      * Get the value of a given attribute of this node
      *
      * @param uri   the namespace uri of the attribute name. (Always "" in this implementation)
      * @param local the local part of the attribute name
      * @return the attribute value if it exists, or null if not
      */

    public override String getAttributeValue(NamespaceUri uri, string local)
    {
        // The namespace argument is ignored. The lookup uses the local name only, and the node
        // must be an element.
        return ((IElement)node).GetAttribute(local);
    }

    /**
      * Determine whether the node has any children.
      *
      * @return true if the node has one or more children
      */

    public override bool hasChildNodes()
    {
        return node.HasChildNodes;
    }

    /**
    * Get a character string that uniquely identifies this node
    *
    * @param buffer to contain a string that uniquely identifies this node, across all
    *               documents
    */

    public override void generateId(StringBuilder buffer)
    {
        Navigator.appendSequentialKey(this, buffer, true);
    }

    /**
    * Copy this node to a given outputter
    *
    * @param copyOptions a selection of the options defined in {@link CopyOptions}
    * @param locationId  If non-null, identifies the location of the instruction
    *                    that requested this copy. If zero, indicates that the location information
    *                    is not available
    */

    public override void copy(Receiver @out, int copyOptions, Location locationId)
    {

        Receiver filter = new NamespaceReducer(@out);
        Navigator.copy(this, filter, copyOptions, locationId);
    }

    public override NamespaceBinding[] getDeclaredNamespaces(NamespaceBinding[] buffer)
    {
        return new NamespaceBinding[0];
    }

    public override NamespaceMap getAllNamespaces()
    {
        // Every node reports the same in-scope map: the default namespace bound to XHTML, with no
        // prefixed bindings.
        return XhtmlNamespaceMap;
    }


    /// <summary>
    /// Get the following sibling node of this node.
    /// </summary>
    /// <returns>the DOM Node representing the next sibling in document order; null if the current node is
    /// the last child of its parent</returns>

    public SteppingNode getNextSibling()
    {
        INode next = node.NextSibling;
        // A sibling's position is derived from this node's own position, plus one here and minus
        // one in getPreviousSibling.
        return next == null ? null : makeWrapper(next, docWrapper, parent, getSiblingPosition() + 1);
    }

    /// <summary>
    /// Get the first child node of this node.
    /// </summary>
    ///<returns>the DOM Node corresponding to the first child node, or null if there
    /// are no children</returns>

    public SteppingNode getFirstChild()
    {
        INode next = node.FirstChild;
        // The first child is at position 0 and has this node as its parent.
        return next == null ? null : makeWrapper(next, docWrapper, this, 0);
    }

    /// <summary>
    /// Get the previous sibling node of this node.
    /// </summary>
    ///<returns>the DOM Node representing the
    /// previous sibling in document order; null if the current node is the first child of its parent</returns>

    public SteppingNode getPreviousSibling()
    {
        INode prev = node.PreviousSibling;
        return prev == null ? null : makeWrapper(prev, docWrapper, parent, getSiblingPosition() - 1);
    }

    public SteppingNode getSuccessorElement(SteppingNode anchor, NamespaceUri uri, String local)
    {

        // The anchor must be an HtmlNodeWrapper, since it is cast. A null anchor lets the search
        // run to the end of the document.
        INode stop = anchor == null ? null : ((HtmlNodeWrapper)anchor).node;
        INode start = this.node;
        do
        {
            start = getSuccessorNode(start, stop);
            if (start == null)
            {
                return null;
            }
        } while (!(start.NodeType == NodeType.Element && start.NodeName.Equals(local)));

        // Made with the two-argument factory, so the result's parent and position are resolved
        // lazily.
        return makeWrapper(start, docWrapper);

    }

    /**
     * Get the next node in document order
     *
     * @param start element: the start node
     * @param anchor element: an ancestor of the start node beyond which we do not search
     * @return the next node in the document after the start node, in document order;
     * or null if there is no such node.
     */

    private static INode getSuccessorNode(INode start, INode anchor)
    {

        // if start has children, the first child is next
        if (start.HasChildNodes)
        {
            // Document order is pre-order: descend first, then move to the next sibling, then to
            // an ancestor's next sibling.
            return start.FirstChild;
        }

        // otherwise, walk up the tree looking for a following sibling
        INode iter = start;
        while (iter != null && iter != anchor)
        {
            INode sibling = iter.NextSibling;
            if (sibling != null)
            {
                return sibling;
            }
            else
            {
                // be sure we haven't walked up too far
                iter = iter.Parent;
                // Climbing stops on reaching the anchor or the root. Nodes after the anchor's
                // subtree are never returned, so the last leaf under the anchor yields null.
                if (iter != null && (anchor == null || iter != anchor))
                {
                    // carry on
                }
                else
                {
                    break;
                }
            }
        }
        return null;
    }
}
