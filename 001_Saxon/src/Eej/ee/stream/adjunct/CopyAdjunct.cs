/*
 * Streams xsl:copy applied to a streamed parent node. processLeft writes the start of the copied
 * element or document when the node is entered, and processRight writes the matching end. The
 * nodeKind field carries the node kind from the first call to the second, so the closing event
 * matches the opening one. A context item that is not a FleetingParentNode leaves nodeKind unset,
 * and then neither call writes anything. When types are not preserved, next is replaced by a
 * ComplexContentOutputter wrapping a schema validator, so later events written through next pass
 * through validation.
 */
using J2N.Text;
using Saxon.Ejava.lang;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.trans;
using Saxon.Hej.expr;
using Saxon.Hej.@event;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.stream.adjunct;

public class CopyAdjunct : StreamingAdjunct, FeedMaker
{
    public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed Out, XPathContext context)  {
        return new CopyFeed((Copy)getExpression(), Out, context);
    }

    private class CopyFeed : ComplexNodeEventFeed
    {
        /// <summary>
        /// Set by processLeft and read by processRight. It stays 0 when no node was started, so no
        /// end event is written.
        /// </summary>
        protected int nodeKind;

        public CopyFeed(Copy expression, ItemFeed result, XPathContext context) : base(expression, result, context)
        {
        }

        protected internal override void processLeft(XPathContext context) {
            Item item = context.getContextItem();
            Copy c = (Copy)getExpression();
            if (item is FleetingParentNode) {
                FleetingParentNode node = (FleetingParentNode)item;
                nodeKind = node.getNodeKind();
                switch (nodeKind) {
                    case Type.ELEMENT:
                        NodeName qname = NameOfNode.makeName(node);
                        bool inheritNamespaces = c.isBequeathNamespacesToChildren();
                        // The annotation is AnyType only for the PRESERVE validation action; every
                        // other action gives Untyped.
                        SchemaType typeCode = c.getValidationAction() == Validation.PRESERVE ? AnyType.INSTANCE : Untyped.INSTANCE;
                        // An option flag is passed to startElement only when namespaces are not
                        // passed on to children.
                        int nsflag = inheritNamespaces ? 0 : 128;
                        if (!c.isPreservingTypes()) {
                            // If source is an element node, we construct a complex content outputter to validate the new content
                            // and attach the new type annotation
                            Schema sSchema = c.getRetainedStaticContext().getImportedSchema();
                            // The validation options require the copied element's own name as the
                            // top-level element.
                            ParseOptions options = c.getValidationOptions().withTopLevelElement(qname.getStructuredQName());
                            try {
                                Receiver validator = sSchema.getElementValidator(next, options, c.getLocation());
                                next = new ComplexContentOutputter(validator);
                            } catch (ValidationException e) {
                                // A failure to build the validator is reported as a dynamic error,
                                // and next is left unwrapped.
                                dynamicError(e);
                            }
                        }
                        // The source node's base URI is used only if the output has no system ID
                        // yet.
                        if (next.getSystemId() == null) {
                            next.setSystemId(node.getBaseURI());
                        }
                        next.startElement(qname, typeCode, c.getLocation(), nsflag);
                        // When namespaces are copied, all of the node's namespaces are written.
                        // Otherwise only the binding for the element's own name is written, and it
                        // is skipped when it is a default-namespace undeclaration.
                        if (c.isCopyNamespaces()) {
                                next.namespaces(node.getAllNamespaces(), 64);
                            } else {
                                NamespaceBinding binding = qname.getNamespaceBinding();
                                if (!binding.isDefaultUndeclaration()) {
                                    next.@namespace(binding.getPrefix(), binding.getNamespaceUri(), 0);
                                }
                            }

                        break;
                    case Type.DOCUMENT:
                        if (!c.isPreservingTypes()) {
                            Schema vSchema = c.getRetainedStaticContext().getImportedSchema();
                            // Document validation uses a space-stripping rule that strips
                            // whitespace from no elements.
                            ParseOptions options = c.getValidationOptions().withSpaceStrippingRule(NoElementsSpaceStrippingRule.INSTANCE);
                            Receiver tv = vSchema.getDocumentValidator(
                                next, node.getBaseURI(), options, c.getLocation());
                            next = new ComplexContentOutputter(tv);
                        }
                        next.startDocument(0);
                        break;
                    default:
                        // Only element and document parent nodes can be copied here.
                        throw new UnsupportedOperationException();
                }
            }
        }
        

        protected internal override void processRight(XPathContext context) {
            try {
                if (nodeKind == Type.DOCUMENT) {
                    // this will also validate the document node
                    next.endDocument();
                } else if (nodeKind == Type.ELEMENT) {
                    next.endElement();
                }
            } catch (Saxon.Hej.trans.XPathException e) {
                // Failures from ending the node, including validation errors, become dynamic
                // errors.
                dynamicError(e);
            }
        }

        public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId) {
            return null; // treat as empty
        }

    } // end of class CopyFeed
}
