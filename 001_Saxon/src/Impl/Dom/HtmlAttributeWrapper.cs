namespace Saxon.Impl.Dom;
using System;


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


using NullPointerException = Saxon.Ejava.lang.NullPointerException;

using StringBuilder = Saxon.Ejava.lang.StringBuilder;

using Type = Saxon.Hej.type.Type;

using Untyped = Saxon.Hej.type.Untyped;

using XPathException = Saxon.Hej.trans.XPathException;

using XPathParser = Saxon.Hej.expr.parser.XPathParser;

using XsltController = Saxon.Hej.trans.XsltController;



/// <summary>
/// This class represents an attribute node implemented as a wrapper around an HTML/DOM attribute node
/// </summary>
public class HtmlAttributeWrapper : AbstractNodeWrapper, SteppingNode, SiblingCountingNode
{
    /// <summary>
    /// The attribute being wrapped, and the element wrapper that owns it. The single-argument
    /// factory rejects a null for either.
    /// </summary>
    private readonly IAttr htmlAttribute;
    private readonly HtmlNodeWrapper parent;
    /// <summary>
    /// -1 means the position among the owner's attributes is not yet known. getSiblingPosition
    /// computes it on first request and caches it.
    /// </summary>
    private int index = -1;

    /**
    * Private constructor
    */

    private HtmlAttributeWrapper(IAttr htmlAttribute, HtmlNodeWrapper parent, int index)
    {
        this.htmlAttribute = htmlAttribute;
        this.parent = parent;
        this.index = index;
    }

    /**
    * Factory method to wrap a DOM Node with a wrapper that implements the Saxon NodeInfo
    * interface.
    *
    * @param node        The DOM node to be wrapped. This must not be null.
    * @param elementWrapper The wrapper of the parent element
    * @return The new wrapper for the supplied node
    */

    protected internal static HtmlAttributeWrapper makeWrapper(IAttr node, HtmlNodeWrapper elementWrapper)
    {
        if (node == null)
        {
            // Both arguments are checked here, before any wrapper exists, so a wrapper made by
            // this factory always has a parent.
            throw new NullPointerException("HtmlAttributeWrapper#makeWrapper: Node must not be null");
        }
        if (elementWrapper == null)
        {
            throw new NullPointerException("HtmlAttributeWrapper#makeWrapper: elementWrapper must not be null");
        }
        // Passes -1 so that the position is computed from the parent's attributes only when it is
        // first needed.
        return new HtmlAttributeWrapper(node, elementWrapper, -1);
    }

    /**
    * Factory method to wrap a DOM Node with a wrapper that implements the Saxon NodeInfo
    * interface.
    *
    * @param node        The DOM node to be wrapped. This must not be null.
    * @param elementWrapper The wrapper of the parent element
    * @param index       position among siblings
    * @return The new wrapper for the supplied node
    */

    protected internal static HtmlAttributeWrapper makeWrapper(IAttr node, HtmlNodeWrapper elementWrapper, int index)
    {
        // No null checks on this path. The caller supplies the position, as iterateAttributes does
        // by numbering the non-xmlns attributes 0, 1, 2 in order.
        return new HtmlAttributeWrapper(node, elementWrapper, index);
    }

    /**
    * Get the underlying DOM node, to implement the VirtualNode interface
    */

    public override Object getUnderlyingNode()
    {
        return htmlAttribute;
    }

    public override int getNodeKind()
    {
        return Type.ATTRIBUTE;
    }

    /**
      * Determine whether this node is the same node as another node.
      *
      * @param other The node to be compared with this node
      * @return true if this NodeInfo object and the supplied NodeInfo object represent the same
      *         node in the tree.
      */

    public override bool Equals(Object other)
    {
        // Identity is the underlying IAttr reference. Two wrappers created separately for the same
        // attribute compare equal.
        if (other is HtmlAttributeWrapper)
        {
            return htmlAttribute == ((HtmlAttributeWrapper)other).htmlAttribute;
        }
        else
        {
            return false;
        }
    }

    /**
    * The hashCode() method obeys the contract for hashCode(): that is, if two objects are equal
    * (represent the same node) then they must have the same hashCode()
    */

    public override int GetHashCode()
    {
        // The hash comes from the generated identifier, so wrappers that are equal by the rule
        // above must produce the same identifier. Each call builds a new string.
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
            // Navigator orders sibling-counting nodes by their positions and ancestry.
            return Navigator.compareOrder(this, sibling);
        }
        // Otherwise the other node decides, and the sign is negated so the result still reads as
        // this node relative to other.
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
        return htmlAttribute.Value;
    }

    public override UnicodeString getUnicodeStringValue()
    {
        return StringView.wrap(htmlAttribute.Value);
    }

    /**
    * Get the local name of this node.
    *
    * @return The local name of this node.
    */

    public override String getLocalPart()
    {
        return htmlAttribute.LocalName;
    }

    /**
    * Get the URI part of the name of this node. This is the URI corresponding to the
    * prefix, or the URI of the default namespace if appropriate.
    *
    * @return The URI of the namespace of this node. Returns the empty string if this is
    *         in no namespace.
    */

    public override NamespaceUri getNamespaceUri()
    {
        // An attribute with no namespace maps to NamespaceUri.NULL rather than being passed to
        // NamespaceUri.of.
        return htmlAttribute.NamespaceUri == null ? NamespaceUri.NULL : NamespaceUri.of(htmlAttribute.NamespaceUri);
    }

    /**
    * Get the URI part of the name of this node. This is the URI corresponding to the
    * prefix, or the URI of the default namespace if appropriate.
    **/

    public override String getURI()
    {
        return "";
    }

    /**
    * Get the prefix of the name of the node. This is defined only for elements and attributes.
    * If the node has no prefix, returns "".
    */

    public override String getPrefix()
    {
        return htmlAttribute.Prefix ?? "";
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
        return htmlAttribute.Name;
    }

    /**
    * Get the NodeInfo object representing the parent of this node
    */

    public override GNode getParent()
    {
        return parent;
    }

    public int getSiblingPosition()
    {
        if (index == -1)
        {
            // scan the siblings of this node to determine its position
            int i = 0;
            // The position is found by scanning the owner's attributes, in which xmlns and xmlns:*
            // are already left out. For class, id, xmlns:x, href, the href attribute gets 2. This
            // agrees with the numbering iterateAttributes assigns.
            SequenceIterator iter = parent.iterateAttributes(null);
            while (true)
            {
                NodeInfo sibling = (NodeInfo)iter.next();
                // If the scan runs out, index is set to the number of attributes scanned.
                if (sibling == null)
                {
                    // can't happen
                    index = i;
                    break;
                }
                else if (Navigator.haveSameName(this, sibling))
                {
                    index = i;
                    break;
                }
                else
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
        // An attribute has no attributes, children or siblings on any of these axes.
        return EmptyIterator.INSTANCE;
    }

    /**
    * Return an iteration over all the nodes reachable by the given axis from this node
    *
    * @param nodeTest A pattern to be matched by the returned nodes; nodes
    *                 that do not match this pattern are not returned
    */

    protected internal override SequenceIterator iterateChildren(NodePredicate nodeTest)
    {
        return EmptyIterator.INSTANCE;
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
        return EmptyIterator.INSTANCE;
    }

    /**
      * Return an enumeration over all the nodes reachable by the descendant axis
      *
      * @param nodeTest A pattern to be matched by the returned nodes; nodes
      *                 that do not match this pattern are not returned
      * @param includeSelf True if the self node is to be included
      * @return an iterator that scans the nodes reachable by the descendant axis
      */

    protected override SequenceIterator iterateDescendants(NodePredicate nodeTest, bool includeSelf)
    {
        // Because getFirstChild returns null, this yields at most the attribute itself, and only
        // when includeSelf is true.
        return new SteppingNavigator.DescendantAxisIterator(this, includeSelf, nodeTest);
    }

    /**
    * Get the value of a given attribute of this node
    *
    * @param uri   the namespace uri of the attribute name
    * @param local the local part of the attribute name
    * @return the attribute value if it exists, or null if not
    */

    public override String getAttributeValue(NamespaceUri uri, string local)
    {
        return null;
    }

    /**
    * Determine whether the node has any children.
    *
    * @return <code>true</code> if the node has one or more children
    */

    public override bool hasChildNodes()
    {
        return false;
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
      * @param out         the Receiver to which the node should be copied
      * @param copyOptions a selection of the options defined in {@link CopyOptions}
      * @param locationId  If non-null, identifies the location of the instruction
      *                    that requested this copy. If zero, indicates that the location information
      *                    is not available
      */

    public override void copy(Receiver @out, int copyOptions, Location locationId)
    {

        // The copy passes through a NamespaceReducer before Navigator writes the attribute to the
        // receiver.
        Receiver filter = new NamespaceReducer(@out);
        Navigator.copy(this, filter, copyOptions, locationId);
    }

    public override NamespaceBinding[] getDeclaredNamespaces(NamespaceBinding[] buffer)
    {
        // Returns a fresh empty array whatever buffer is passed. Attributes declare no namespaces.
        return new NamespaceBinding[0];
    }

    /// <summary>
    /// Get the following sibling node (dummy implementation for interface reasons only)
    /// </summary>
    /// <returns>null</returns>

    public SteppingNode getNextSibling()
    {
        // Stepping navigation never moves sideways or down from an attribute.
        return null;
    }

    /// <summary>
    /// Get the first child node (dummy implementation for interface reasons only)
    /// </summary>
    /// <returns>null</returns>

    public SteppingNode getFirstChild()
    {
        return null;
    }

    /// <summary>
    /// Get the preceding sibling node (dummy implementation for interface reasons only)
    /// </summary>
    /// <returns>null</returns>

    public SteppingNode getPreviousSibling()
    {
        return null;
    }

    /// <summary>
    /// Get the next element with a given namespace uri and local name, as found by the parent element
    /// </summary>
    /// <param name="anchor"></param>
    /// <param name="uri">namespace uri</param>
    /// <param name="local">local name</param>
    /// <returns>the next matching element, or null</returns>

    public SteppingNode getSuccessorElement(SteppingNode anchor, NamespaceUri uri, String local)
    {
        // The successor search is delegated to the owning element, so it starts from that
        // element's position in the tree.
        return parent.getSuccessorElement(anchor, uri, local);
    }
}
