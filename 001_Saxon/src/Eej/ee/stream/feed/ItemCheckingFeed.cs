/*
 * Checks each item flowing through a streamed pipeline against a required item type and forwards
 * matching items to the next feed. Items that arrive whole, through append or
 * startSelectedParentNode, are tested directly. For nodes that arrive as events, only the
 * outermost document or element start is tested, and level counts nesting so inner starts pass
 * unchecked. The first mismatch is reported through dynamicError, which marks the feed failed;
 * after that no items, node ends or close are forwarded.
 */
using System.Collections.Immutable;
using Saxon.Eej.ee.stream.om;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.type.gnode;
using Saxon.Hej.tree.util;
using Saxon.Ejava.lang;
using System;
using Type = Saxon.Hej.type.Type;



namespace Saxon.Eej.ee.stream.feed;
public class ItemCheckingFeed : ItemFeed {

    private readonly ItemType requiredType;
    private readonly RoleDiagnostic role;
    private readonly Configuration config;
    /// <summary>
    /// Nesting depth of start events; 0 means the next start is a top-level item that must be
    /// checked.
    /// </summary>
    private int level = 0;
    private readonly bool allowAnyElement;

    /**
     * Create an ItemFeed
     *
     * @param checker the expression that performs the type checking
     * @param result  the ItemFeed that will receive the delivered selected items
     * @param context the XPath dynamic context
     * @throws XPathException if a dynamic error occurs
     */

    public ItemCheckingFeed(Expression checker, ItemFeed result, XPathContext context)
        : base(checker, result, context) {
        requiredType = ((ItemChecker) checker).getRequiredType();
        role = ((ItemChecker) checker).getRoleLocator();
        config = context.getConfiguration();
        Affinity rel = config.getTypeHierarchy().relationship(requiredType, NodeKindType.ELEMENT);
        // If the required type is element() or wider, every element matches, so building and
        // checking an Orphan for each element start can be skipped.
        allowAnyElement = rel == Affinity.SAME_TYPE || rel == Affinity.SUBSUMES;
    }

    public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId) {
        if (!hasFailed()) {
            checkItemType(node);
            return getResultFeed().startSelectedParentNode(node, locationId);
        }
        // After failure no receiver is offered, so the node's content events are not passed on.
        return null;
    }

    /**
     * Notify the end of a parent node selected by the rules of this ItemFeed
     *
     * @throws net.sf.saxon.trans.XPathException if an error occurs
     */

    public override void endSelectedParentNode(Location locationId) {
        if (!hasFailed()) {
            getResultFeed().endSelectedParentNode(locationId);
        }
    }

    public override void append(Item item) {
        if (!hasFailed()) {
            checkItemType(item);
            ((Receiver) getNextOutputter()).append(item);
        }
    }

    private void checkItemType(Item item) {
        TypeHierarchy th = config.getTypeHierarchy();
        // Because of the hasFailed test, only the first mismatch is reported.
        if (!hasFailed() && !requiredType.matches(item)) {
            String message = role.composeErrorMessage(requiredType, item, th);
            String errorCode = role.getErrorCode();
            // XPDY0050 is raised as a dynamic error, not a type error; every other code goes
            // through typeError, which flags the exception as a type error.
            if ("XPDY0050".Equals(errorCode)) {
                XPathException err = new XPathException(message, errorCode, getExpression().getLocation());
                err.setIsTypeError(false);
                dynamicError(err);
            }
            else {
                typeError(message, errorCode);
            }
        }
    }

    /**
     * End of input
     */
    public override void close() {
        if (!hasFailed()) {
            getResultFeed().close();
        }
    }

    private void typeError(String message, String errorCode) {
        XPathException err = new XPathException(message, errorCode, getExpression().getLocation());
        err.setIsTypeError(true);
        dynamicError(err);
    }

    public override void startDocument(int properties) {
        // The post-increment tests the depth before this start, so only the outermost of nested
        // documents is checked.
        if (level++ == 0) {
            checkItemType(new FleetingDocumentNode(-1));
        }
        base.startDocument(properties);
    }

    public override void startElement(NodeName elemName, SchemaType type, Location location, int properties) {
        // level is incremented even when allowAnyElement skips the check, which keeps it paired
        // with endElement. The Orphan carries only kind, name and type annotation, because
        // attributes and content have not arrived yet.
        if (level++ == 0 && !allowAnyElement) {
            Orphan o = new Orphan(config);
            o.setNodeKind(Type.ELEMENT);
            o.setNodeName(elemName);
            o.setTypeAnnotation(type);
            checkItemType(o);
        }
        base.startElement(elemName, type, location, properties);
    }

    public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties) {
        if (level++ == 0 && !allowAnyElement) {
            Orphan o = new Orphan(config);
            o.setNodeKind(Type.ELEMENT);
            o.setNodeName(elemName);
            o.setTypeAnnotation(type);
            checkItemType(o);
        }
        base.startElement(elemName, type, attributes, namespaces, location, properties);
    }

    public override void endElement() {
        // Returning to 0 lets the next top-level start be checked again.
        level--;
        base.endElement();
    }

    public override void endDocument() {
        level--;
        base.endDocument();
    }

}
