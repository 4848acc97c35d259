using Saxon.Hej.expr;
using Saxon.Eej.ee.stream.om;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;



/**
 * An ItemFeed that evaluates an expression against an non-streamed context, delivering the results of the
 * evaluation to another ItemFeed
 */
namespace Saxon.Eej.ee.stream.feed;

/// <summary>
/// Ignores the streamed input and evaluates its expression on the unstreamed context, once per
/// selected node or appended item.
/// </summary>
public class MotionlessFeed : ItemFeed {

    private readonly Expression expression;
    private bool selected = false;


    /**
     * Create an ItemFeed
     *
     * @param expression the expression to be evaluated
     * @param result     the ItemFeed that will receive the delivered selected items
     * @param context    the XPath dynamic context
     * @throws net.sf.saxon.trans.XPathException if a dynamic error occurs
     */

    public MotionlessFeed(Expression expression, ItemFeed result, XPathContext context)
        : base(expression, result, context) {
        this.expression = expression;
    }

    /**
     * Evaluate the expression against the non-streamed context. Expected to deliver a single item, usually a
     * node; any item that is not a node will just be passed straight through to the next outputter, but a node
     * will be translated to a streamed node and fed into the stream as if returned by the streamed expression
     *
     * @param node in this case there will not be a parent node
     *
     * @return the receiver for events relating to the result
     * @throws net.sf.saxon.trans.XPathException if a dynamic error occurs
     */

    public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId) {
        // Evaluation stops at the first streamed parent node; items after it in the result are
        // never delivered. Items before it are passed on as-is.
        SequenceIterator iter = expression.iterate(getContext());
        Item item;
        while ((item = iter.next()) != null) {
            if (item is FleetingParentNode) {
                // Remembers that a node start was forwarded, so endSelectedParentNode is sent
                // onward only when it pairs with that start.
                selected = true;
                return getResultFeed().startSelectedParentNode((FleetingParentNode) item, locationId);
            }
            else {
                getResultFeed().append(item);
            }
        }
        return null;
    }

    public override void append(Item item) {
        // The incoming item itself is discarded; only the expression's result is pushed, once for
        // each item appended.
        processItems(expression.iterate(getContext()), getNextOutputter());
    }

    /**
     * Notify the end of a parent node selected by the rules of this ItemFeed
     *
     * @throws net.sf.saxon.trans.XPathException if an error occurs
     */

    public override void endSelectedParentNode(Location locationId) {
        if (selected) {
            getResultFeed().endSelectedParentNode(locationId);
            selected = false;
        }
    }

}
