/*
 * Emits a shallow copy of the context node around the events that stream through it. open writes
 * either a document start, or an element start with the node's name and in-scope namespaces
 * followed by the result of applying the mode's templates to its attributes. Items are passed
 * straight on. close writes the matching end event and closes downstream. Both open and close read
 * the context item to choose between document and element, so it must be a node and must be the
 * same node at both times.
 */
using Saxon.Hej.pattern.nodetest;
using Saxon.Hej.trans;
using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.@event;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.tree.iter;
using Saxon.Hej.type;
namespace Saxon.Eej.ee.stream.feed;
public class ShallowCopyEventFeed : ItemFeed {

    private readonly Mode mode;

    /**
     * Create a ShallowCopyEventFeed
     *
     * @param mode             the mode being used for the shallow copy
     * @param parentExpressionFeed   the ItemFeed that will receive any constructed text nodes. Or null.
     * @param context          the XPath dynamic context
     * @throws net.sf.saxon.trans.XPathException if a dynamic error occurs
     */

    public ShallowCopyEventFeed(Mode mode, ItemFeed parentExpressionFeed, XPathContext context)
        : base((Expression) null, parentExpressionFeed, context) {
        // The base call passes a null expression, so errors reported by this feed get no location
        // from it.
        this.mode = mode;
    }

    public override void open(Terminator terminator) {
        base.open(terminator);
        XPathContext context = getContext();
        Outputter next = getNextOutputter();
        NodeInfo current = (NodeInfo) context.getContextItem();
        if (current.getNodeKind() == Type.DOCUMENT) {
            next.startDocument(ReceiverOption.NONE);
            return;
        }
        XPathContextMajor c2 = context.newContext();
        // The copied element is annotated xs:anyType in a schema-aware executable and xs:untyped
        // otherwise.
        SchemaType lax = context.getController().getExecutable().isSchemaAware() ? AnyType.INSTANCE : Untyped.INSTANCE;
        next.startElement(NameOfNode.makeName(current), lax, Loc.NONE, ReceiverOption.NONE);
        foreach (NamespaceBinding ns in current.getAllNamespaces()) {
            next.@namespace(ns.getPrefix(), ns.getNamespaceUri(), ReceiverOption.NONE);
        }

        SequenceIterator atts = current.iterateAttributeAxis(AnyGNode.TEST);
        // Templates are applied only when the axis iterator is not the shared empty iterator. c2
        // takes the attributes as its focus and keeps the caller's local and tunnel parameters.
        if (atts != EmptyIterator.INSTANCE) {
            c2.trackFocus(atts);
            mode.applyTemplates(
                context.getLocalParameters(), context.getTunnelParameters(), null, next, c2, Loc.NONE);
        }
    }

    public override void append(Item item) {
        ((Receiver) getNextOutputter()).append(item);
    }

    /**
     * End of input
     */
    public override void close() {
        if (((NodeInfo) getContext().getContextItem()).getNodeKind() == Type.DOCUMENT) {
            getNextOutputter().endDocument();
        }
        else {
            getNextOutputter().endElement();
        }
        // The end event is written first, so the copied node is complete before downstream is
        // closed.
        base.close();
    }
}
