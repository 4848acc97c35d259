using Saxon.Hej.expr;
using Saxon.Eej.ee.stream.om;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Saxon.Ejava.lang;
using System;
using Type = Saxon.Hej.type.Type;


/**
 * An ItemFeed designed to process the "grounded" value of a "construct-type sequence constructor" as defined in XSLT 3.0,
 * that is, the value of a SimpleContentConstructor (Saxon extension), or an xsl:element instruction with body="text",
 * or an xsl:attribute instruction in the same case, or <code>&lt;xsl:element&gt;&lt;xsl:text&gt;..&lt;/xsl:text&gt;&lt;/xsl:element&gt;</code>.
 * We need to concatenate all the text nodes that result from the evaluation of the grounded expression, and then "cast"
 * the resulting string to build a typed node
 */
namespace Saxon.Eej.ee.stream.feed;

/// <summary>
/// Joins the text of a grounded sequence into one string, then builds the node's typed value from
/// it.
/// </summary>
public class SimpleContentFeed : AbsorptionFeed {

    public SimpleContentFeed(ItemFeed result) : base(result, null) {

    }

    protected internal override AbsorptionFeed.PendingItem makePendingItem(int sequenceNr, FleetingParentNode node) {
        return new PendingContent(sequenceNr, node);
    }

    protected internal override Sequence processGroundedItem(Item item) {
        if (item is NodeInfo && ((NodeInfo) item).getNodeKind() == Type.TEXT) {
            // An empty text node adds nothing, so it yields an empty sequence rather than an empty
            // string.
            if (item.getUnicodeStringValue().isEmpty()) {
                return EmptySequence.INSTANCE;
            }
            else {
                return item.atomize();
            }
        }
        else if (item is AtomicValue) {
            return item;
        }
        else if (item is NodeInfo) {
            return item.atomize();
        }
        else {
            // Items that cannot be atomized raise a type error.
            XPathException err = new XPathException(
                "Cannot atomize item of type " + Type.displayTypeName(item), "FOTY0013", getExpression().getLocation());
            err.setIsTypeError(true);
            throw err;
        }
    }

    private class PendingContent : PendingItem {

        public UnicodeBuilder buffer;
        public FleetingParentNode node;

        public PendingContent(int sequence, FleetingParentNode node) : base(sequence) {
            buffer = new UnicodeBuilder();
            this.node = node;
        }

        public override Receiver getGatherer() {
            return new StringValueGatherer(buffer);
        }

        public override Sequence deliver() {
            // Any node that is not an element is assumed to be a document node; another kind would
            // fail the cast.
            if (node is FleetingElementNode) {
                FleetingElementNode elem = (FleetingElementNode) node;
                elem.setStringValue(buffer.toUnicodeString());
                return elem.atomize();
            }
            else {
                FleetingDocumentNode doc = (FleetingDocumentNode) node;
                doc.setStringValue(buffer.toUnicodeString());
                return doc.atomize();
            }
        }

        public override void rollback() {
            // Clearing the buffer discards partial text, so a retried attempt starts empty.
            buffer.clear();
        }
    }

}
