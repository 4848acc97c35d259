/*
 * Checks that every item passing through matches AnyGNodeType and raises a dynamic error for the
 * first one that does not, while forwarding the stream unchanged. Items and selected parent nodes
 * are tested as they arrive. For streamed document and element events, only the outermost start
 * event is tested: level counts the open starts, so nested descendants pass without a check.
 * Element starts are tested only when the type hierarchy shows that the required type does not
 * already cover every element. After a failure, the selected-node, append and close methods stop
 * forwarding.
 */
using Saxon.Eej.ee.stream.om;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;
using Saxon.Hej.tree.util;
using Saxon.Hej.type;
using Saxon.Hej.type.gnode;

namespace Saxon.Eej.ee.stream.feed {

    public class GNodeCoercerFeed : ItemFeed {

        private readonly ItemType requiredType;
        private readonly RoleDiagnostic role;
        private readonly Configuration config;
        /// <summary>
        /// Depth of open document and element start events. Every start increments it and every end
        /// decrements it, so zero means the next start is a top-level node.
        /// </summary>
        private int level;
        /// <summary>
        /// True when the type hierarchy reports the required type as the same as, or subsuming, the
        /// element node kind. In that case no element can fail the check, so the per-element test
        /// is skipped.
        /// </summary>
        private readonly bool allowAnyElement;

        public GNodeCoercerFeed(Expression checker, ItemFeed result, XPathContext context)
            : base(checker, result, context) {
            requiredType = AnyGNodeType.getInstance();
            role = new RoleDiagnostic(RoleDiagnostic.MISC, "item", 0);
            this.config = context.getConfiguration();
            Affinity aff = this.config.getTypeHierarchy().relationship(requiredType, NodeKindType.ELEMENT);
            allowAnyElement = (aff == Affinity.SAME_TYPE || aff == Affinity.SUBSUMES);
        }

        public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId) {
            if (!hasFailed()) {
                checkItemType(node);
                return getResultFeed().startSelectedParentNode(node, locationId);
            }
            return null;
        }

        public override void endSelectedParentNode(Location locationId) {
            if (!hasFailed()) {
                getResultFeed().endSelectedParentNode(locationId);
            }
        }

        /// <summary>
        /// Deliver an atomic value: that is, supply a zero-length array of XML events
        /// representing a sequence containing a single atomic value
        /// </summary>
        public override void append(Item item) {
            if (!hasFailed()) {
                checkItemType(item);
                ((Receiver)getNextOutputter()).append(item);
            }
        }

        private void checkItemType(Item item) {
            TypeHierarchy th = config.getTypeHierarchy();
            if (!hasFailed()) {
                if (!requiredType.matches(item)) {
                    string message = role.composeErrorMessage(requiredType, item, th);
                    string errorCode = role.getErrorCode();
                    // XPDY0050 is reported as a dynamic error with the type-error flag cleared;
                    // every other code goes through typeError, which sets the flag.
                    if ("XPDY0050".Equals(errorCode)) {
                        XPathException e = new XPathException(message, errorCode, getExpression().getLocation());
                        e.setIsTypeError(false);
                        dynamicError(e);
                    } else {
                        typeError(message, errorCode);
                    }
                }
            }
        }

        public override void close() {
            if (!hasFailed()) {
                getResultFeed().close();
            }
        }

        private void typeError(string message, string errorCode) {
            XPathException e = new XPathException(message, errorCode, getExpression().getLocation());
            e.setIsTypeError(true);
            dynamicError(e);
        }

        public override void startDocument(int properties) {
            // The post-increment tests the depth before this start, so only a top-level document
            // node is checked; a nested startDocument only raises the depth.
            if (level++ == 0) {
                checkItemType(new FleetingDocumentNode(-1));
            }
            base.startDocument(properties);
        }

        public override void startElement(Saxon.Hej.om.NodeName elemName, SchemaType type, Location location, int properties) {
            if (level++ == 0 && !allowAnyElement) {
                // No node exists yet at this point, so a parentless node carrying the element's
                // name and type annotation is built for matches() to test before the content
                // arrives.
                Orphan orphan = new Orphan(config);
                orphan.setNodeKind(Type.ELEMENT);
                orphan.setNodeName(elemName);
                orphan.setTypeAnnotation(type);
                checkItemType(orphan);
            }
            base.startElement(elemName, type, location, properties);
        }

        public override void startElement(NodeName elemName, SchemaType type, Saxon.Hej.om.AttributeMap attributes, Saxon.Hej.om.NamespaceMap namespaces, Location location, int properties) {
            if (level++ == 0 && !allowAnyElement) {
                Orphan orphan = new Orphan(config);
                orphan.setNodeKind(Type.ELEMENT);
                orphan.setNodeName(elemName);
                orphan.setTypeAnnotation(type);
                checkItemType(orphan);
            }
            base.startElement(elemName, type, attributes, namespaces, location, properties);
        }

        public override void endElement() {
            // Balances the increment made by the matching start call.
            level--;
            base.endElement();
        }

        public override void endDocument() {
            level--;
            base.endDocument();
        }
    }
}
