using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.@event;
using Saxon.Hej.expr.parser;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Hej.tree.tiny;
using Saxon.Hej.tree.util;
using Saxon.Ejava;
using System;
using Type = Saxon.Hej.type.Type;



/**
 * An ItemFeed is a push-mode sequence of items. Events are passed to the feed as method calls: the
 * final destination for the events may be a query expression, or it may be a transformation. This
 * abstract class represents the general case where the consumer of the events creates them from
 * a nested expression: the subclass handles the case where the item feed forms the root of a
 * stylesheet template rule.
 */
namespace Saxon.Eej.ee.stream.feed;
/// <summary>
/// Turns tree events into items. Events arriving outside any open element or document become
/// parentless nodes; events inside one are gathered into a tree that is appended as a single node
/// once its outermost element or document closes.
/// </summary>
public abstract class GroundedItemFeed : ItemFeed {

    /// <summary>
    /// Nesting depth of the tree being built; zero means no tree is open. Only meaningful while a
    /// builder exists.
    /// </summary>
    private int level = 0;
    private Builder builder = null;
    private Outputter buildingOutputter = null;


    /**
     * Create an ItemFeed
     *
     * @param result  the ItemFeed that will receive the delivered selected items
     * @param context the XPath dynamic context
     * @throws XPathException if a dynamic error occurs
     */

    public GroundedItemFeed(ItemFeed result, XPathContext context)
        : base(result, context) {
    }

    /**
     * Create an ItemFeed
     *
     * @param result     the ItemFeed that will receive the delivered selected items
     * @param context    the XPath dynamic context
     * @throws XPathException if a dynamic error occurs
     */

    public GroundedItemFeed(Expression exp, ItemFeed result, XPathContext context)
        : base(exp, result, context) {
    }


    /// <summary>
    /// Each outermost element or document gets a fresh builder, so each one appended is a separate
    /// tree.
    /// </summary>
    private void makeBuilder() {
        builder = new TinyBuilder(getPipelineConfiguration());
        buildingOutputter = new ComplexContentOutputter(builder);
        buildingOutputter.open();
    }

    /**
     * Start of a document node.
     *
     * @param properties integer bit-significant properties defining any special
     *                   behaviour required of the Receiver
     * @throws XPathException if an error occurs
     */

    public override void startDocument(int properties) {
        // A document start with no tree open begins a new tree. One arriving inside an open tree
        // only deepens the nesting, so the outer tree stays the unit that is appended.
        if (buildingOutputter == null) {
            level = 1;
            makeBuilder();
        }
        else {
            // A top-level document starts at level 1, as a top-level element does; endDocument and
            // endElement both test for 0 after decrementing, and changing either rule breaks the
            // pairing.
            level++;
        }
        buildingOutputter.startDocument(0);
    }

    /**
     * End of document
     *
     * @throws XPathException if an error occurs
     */

    public override void endDocument() {
        // A top-level document end returns to 0 and closes and appends the whole tree. Keep this
        // matched to the counting in startDocument.
        level--;
        buildingOutputter.endDocument();
        if (level == 0) {
            buildingOutputter.close();
            NodeInfo doc = builder.getCurrentRoot();
            append(doc);
            // Clearing both fields is what routes later top-level events back to the
            // parentless-node branches.
            builder = null;
            buildingOutputter = null;
        }
    }

    /**
     * Set Unparsed Entity URI
     *
     * @param name     the name of the unparsed entity
     * @param systemID the system id of the unparsed entity
     * @param publicID the public id of the unparsed entity
     * @throws XPathException if an error occurs
     */

    public override void setUnparsedEntity(String name, String systemID, String publicID) {
        if (buildingOutputter != null) {
            buildingOutputter.setUnparsedEntity(name, systemID, publicID);
        }
    }

    /**
     * Notify the start of an element
     *
     * @param elemName   Integer code identifying the name of the element within the name pool.
     * @param attributes Integer codes identifying the attributes of this element.
     *                   Angle brackets (that is, special characters such as < and >) already replaced.
     *                   This array also contains namespace declarations (as if they were attributes with
     *                   names in a special namespace). The array may be reused as soon as control
     *                   is returned from the method.
     * @param properties Additional information about the element
     * @throws XPathException if an error occurs
     */

    public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties) {
        // The element branch tests builder while the other events test buildingOutputter; both are
        // set and cleared together, so the two tests agree.
        if (builder == null) {
            level = 0;
            makeBuilder();
        }
        // Raised for every element, the top-level one included, so the closing endElement at level
        // 0 marks the end of the outermost element.
        level++;
        ((Receiver) buildingOutputter).startElement(elemName, type, attributes, namespaces, location, properties);
    }

    /**
     * Abstract method startElement, with String parameters, supports the push rule where xsl:element assembles the QName
     * @param elemName
     * @param typeCode
     * @param location
     * @param properties
     */
    public override void startElement(NodeName elemName, SchemaType typeCode, Location location, int properties) {
        if (builder == null) {
            level = 0;
            makeBuilder();
        }
        level++;
        buildingOutputter.startElement(elemName, typeCode, location, properties);
    }

    /**
     * Notify a namespace
     */

    public override void @namespace(String prefix, NamespaceUri namespaceUri, int properties) {
        // A namespace arriving with no tree open becomes a parentless namespace node: the prefix
        // is its name and the URI its string value.
        if (buildingOutputter == null) {
            Orphan o = new Orphan(getConfiguration());
            o.setNodeKind(Type.NAMESPACE);
            o.setNodeName(new NoNamespaceName(prefix));
            o.setStringValue(namespaceUri.toUnicodeString());
            append(o);
        }
        else {
            buildingOutputter.@namespace(prefix, namespaceUri, properties);
        }
    }

    /**
     * Notify an attribute
     *
     * @param attName  Integer code identifying the name of the attribute within the name pool.
     * @param typeCode The type annotation
     * @param value    The string value of the attribute
     * @param location an integer which can be interpreted using a LocationProvider
     * @param properties         Additional information about the attribute
     * @throws XPathException if an error occurs
     */

    public override void attribute(NodeName attName, SimpleType typeCode, String value, Location location, int properties) {
        // A top-level attribute becomes a parentless node that keeps its type annotation, so
        // checks further down the chain see the annotated type.
        if (buildingOutputter == null) {
            Orphan o = new Orphan(getConfiguration());
            o.setNodeKind(Type.ATTRIBUTE);
            o.setTypeAnnotation(typeCode);
            o.setNodeName(attName);
            o.setStringValue(StringView.tidy(value));
            append(o);
        }
        else {
            buildingOutputter.attribute(attName, typeCode, value, location, properties);
        }
    }

    /**
     * Notify the start of the content, that is, the completion of all attributes and namespaces.
     * Note that the initial receiver of output from XSLT instructions will not receive this event,
     * it has to detect it itself. Note that this event is reported for every element even if it has
     * no attributes, no namespaces, and no content.
     *
     * @throws XPathException if an error occurs
     */

    public override void startContent() {
        // With no tree open there is no element to complete, so the event is dropped.
        if (buildingOutputter != null) {
            buildingOutputter.startContent();
        }
    }

    /**
     * Notify the end of an element
     *
     * @throws XPathException if an error occurs
     */

    public override void endElement() {
        // Decremented even when no tree is open. An unmatched endElement therefore drives level
        // negative until the next tree resets it to zero.
        level--;
        if (buildingOutputter != null) {
            buildingOutputter.endElement();
            if (level == 0) {
                buildingOutputter.close();
                NodeInfo element = builder.getCurrentRoot();
                append(element);
                builder = null;
                buildingOutputter = null;
            }
        }
    }

    /**
     * Notify character data. Note that some receivers may require the character content to be sent
     * in a single event, but this is not guaranteed
     *
     * @param chars      The characters
     * @param location   provides information such as line number and system ID.
     * @param properties Additional information about the text node, see constants in
     *                   {@link net.sf.saxon.om.Receiver}.
     * @throws net.sf.saxon.trans.XPathException for example if validation fails
     */
    public override void characters(UnicodeString chars, Location location, int properties) {
        if (buildingOutputter == null) {
            Orphan o = new Orphan(getConfiguration());
            o.setNodeKind(Type.TEXT);
            o.setStringValue(chars.tidy());
            append(o);
        }
        else {
            buildingOutputter.characters(chars, location, properties);
        }
    }

    /**
     * Output a processing instruction
     *
     * @param name      The PI name. This must be a legal name (it will not be checked).
     * @param data      The data portion of the processing instruction
     * @param location  provides information such as line number and system ID.
     * @param properties Additional information about the PI.
     * @throws XPathException if an error occurs
     */

    public override void processingInstruction(String name, UnicodeString data, Location location, int properties) {
        if (buildingOutputter == null) {
            Orphan o = new Orphan(getConfiguration());
            o.setNodeKind(Type.PROCESSING_INSTRUCTION);
            o.setNodeName(new NoNamespaceName(name));
            o.setStringValue(data.tidy());
            append(o);
        }
        else {
            buildingOutputter.processingInstruction(name, data, location, properties);
        }
    }

    /**
     * Output a comment
     *
     * @param content The content of the comment
     * @param location an integer which can be interpreted using a LocationProvider
     * @param properties Additional information about the comment
     * @throws XPathException     for example if the content is invalid in an XML document.
     * @throws IllegalStateException: attempt to output a comment when the content is invalid
     */

    public override void comment(UnicodeString content, Location location, int properties) {
        if (buildingOutputter == null) {
            Orphan o = new Orphan(getConfiguration());
            o.setNodeKind(Type.COMMENT);
            o.setStringValue(content.tidy());
            append(o);
        }
        else {
            buildingOutputter.comment(content, location, properties);
        }
    }

}
