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


using StringBuilder = Saxon.Ejava.lang.StringBuilder;

using Type = Saxon.Hej.type.Type;

using Untyped = Saxon.Hej.type.Untyped;

using XPathException = Saxon.Hej.trans.XPathException;

using XPathParser = Saxon.Hej.expr.parser.XPathParser;

using XsltController = Saxon.Hej.trans.XsltController;



/// <summary>
/// Root of the wrapped tree. Its children are the document's DOM children with the doctype left
/// out.
/// </summary>
public class HtmlDocumentWrapper : AbstractNodeWrapper, HtmlContainerNodeWrapper, SiblingCountingNode
{
    private IDocument htmlDocument;

    /// <summary>
    /// Only the first element child of the document is kept here. It stays null when the document
    /// has no element child.
    /// </summary>
    private HtmlNodeWrapper outermostElement = null;

    public HtmlDocumentWrapper(IDocument doc, String baseURI, Saxon.Hej.Configuration config)
    {
        htmlDocument = doc;
        // The tree info must be in place before any child wrapper is made, because
        // HtmlNodeWrapper.makeWrapper copies treeInfo from this document wrapper.
        treeInfo = new GenericTreeInfo(config);
        ((GenericTreeInfo)treeInfo).setSystemId(baseURI);
        ((GenericTreeInfo)treeInfo).setRootNode(this);
        // Comments, text or a doctype that come before the first element are passed over. That
        // element is wrapped with its position left to be worked out, as the child axis numbers it.
        foreach (INode child in doc.ChildNodes)
        {
            if (child.NodeType == NodeType.Element)
            {
                outermostElement = HtmlNodeWrapper.makeWrapper(child, this, this, -1);
                break;
            }
            // Ignore whitespace before the outermost element
        }

    }

    public override Object getUnderlyingNode()
    {
        return htmlDocument;
    }

    public override int getNodeKind()
    {
        return Type.DOCUMENT;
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
        if (other is HtmlDocumentWrapper)
        {
            // Two document wrappers are equal only when they wrap the same IDocument reference.
            return htmlDocument == ((HtmlDocumentWrapper)other).htmlDocument;
        }
        return false;
    }

    /**
      * The hashCode() method obeys the contract for hashCode(): that is, if two objects are equal
      * (represent the same node) then they must have the same hashCode()
      */

    public override int GetHashCode()
    {
        // The hash is derived from the generated identifier, which keeps it consistent with
        // equality.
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

    public override string getStringValue()
    {
        // The string value is that of the outermost element only, or empty when there is none.
        // Top-level text outside it is not included.
        return outermostElement == null ? "" : outermostElement.getStringValue();
    }

    public override UnicodeString getUnicodeStringValue()
    {
        return outermostElement == null ? EmptyUnicodeString.getInstance() : outermostElement.getUnicodeStringValue();
    }

    /**
      * Get the local name of this node.
      *
      * @return The local name of this node.
      */

    public override string getLocalPart()
    {
        return "";
    }

    /**
      * Get the URI part of the name of this node. This is the URI corresponding to the
      * prefix, or the URI of the default namespace if appropriate.
      * @return The URI of the namespace of this node. Returns the empty string if this is
      *         in no namespace.
      */

    public override String getURI()
    {
        return "";
    }

    public override NamespaceUri getNamespaceUri()
    {
        return NamespaceUri.NULL;
    }

    /**
      * Get the prefix of the name of this node. This is defined only for elements and attributes.
      * If the node has no prefix, or for other kinds of node, return a zero-length string.
      *
      * @return The prefix of this node. For a node with no name, return an empty string.
      */

    public override String getPrefix()
    {
        return "";
    }

    public override string getDisplayName()
    {
        return "";
    }

    /**
    * Get the NodeInfo object representing the parent of this node
    */

    public override NodeInfo getParent()
    {
        return null;
    }

    public int getSiblingPosition()
    {
        // The document is the root, so its position is always 0.
        return 0;
    }

    /**
    * Return the system id of the document, which also serves as its base URI.
    *
    * @return the system id of the document
    */

    public override string getSystemId()
    {
        // The base URI passed to the constructor is stored as the system id and also returned as
        // the base URI.
        return ((GenericTreeInfo)getTreeInfo()).getSystemId();
    }

    public override string getBaseURI()
    {
        return ((GenericTreeInfo)getTreeInfo()).getSystemId();
    }

    /**
      * Return an enumeration over all the nodes reachable by the given axis from this node
      *
      * @param nodeTest A pattern to be matched by the returned nodes
      */

    protected internal override SequenceIterator iterateAttributes(NodePredicate nodeTest)
    {
        // An empty result because a DocumentWrapper node in XPath has no attributes
        return EmptyIterator.INSTANCE;
    }

    protected internal override SequenceIterator iterateChildren(NodePredicate nodeTest)
    {
        // A document with no children returns the shared empty iterator without building a list.
        if (!htmlDocument.HasChildNodes)
        {
            return EmptyIterator.INSTANCE;
        }
        List<NodeInfo> children = new List<NodeInfo>();
        int index = 0;
        foreach (INode child in htmlDocument.ChildNodes)
        {
            if (child.NodeType == NodeType.DocumentType)
            {
                // A doctype is skipped without using up a position. For doctype, comment, html the
                // positions are comment 0 and html 1.
                continue; // irrelevant for queries
            }
            // The index advances before the node test, so positions count every non-doctype child
            // and not just the matches.
            HtmlNodeWrapper wrapper = HtmlNodeWrapper.makeWrapper(child, this, this, index++);
            if (nodeTest == null || nodeTest.test(wrapper))
            {
                children.Add(wrapper);
            }
        }
        return new ListIterator.Of<NodeInfo>(children);
    }

    /**
      * Return an enumeration over all the nodes reachable by the given axis from this node
      *
      * @param nodeTest A pattern to be matched by the returned nodes
      * @param forwards true if this is a forwards axis, false if it is a reverse axis
      */

    protected internal override SequenceIterator iterateSiblings(NodePredicate nodeTest, bool forwards)
    {
        return EmptyIterator.INSTANCE;
    }

    /**
      * Get the value of a given attribute of this node
      *
      * @param uri   the namespace URI of the attribute name. This must be the absolute URI, not a prefix.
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
      * @return True if the node has one or more children
      */

    public override bool hasChildNodes()
    {
        // Always true, regardless of what the document contains.
        return true;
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

    /**
    * Get the next sibling node of this node.
    *
    * @return null.
    */

    public SteppingNode getNextSibling()
    {
        return null;
    }

    /**
    * Get the first child node of this node.
    */

    public SteppingNode getFirstChild()
    {
        // Stepping starts at the outermost element, not at the first DOM child. Top-level comments
        // are not reached through this path.
        return outermostElement;
    }

    /**
    * Get the previous sibling node of this node.
    *
    * @return null.
    */

    public SteppingNode getPreviousSibling()
    {
        return null;
    }

    public SteppingNode getSuccessorElement(SteppingNode anchor, NamespaceUri uri, String local)
    {
        // The outermost element if its name matches, else the first match after it.
        if (outermostElement == null || ((INode)outermostElement.getUnderlyingNode()).NodeName.Equals(local))
        {
            return outermostElement;
        }
        return outermostElement.getSuccessorElement(null, uri, local);
    }
}
