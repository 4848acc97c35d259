using Saxon.Hej.expr;
using Saxon.Eej.ee.stream.om;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;
using Saxon.Hej.tree.iter;
using Saxon.Ejava.lang;



/**
 * Map the item sent into this feed to another value (by applying the item mapping function to it),
 * and send the result to the next feed
 */
namespace Saxon.Eej.ee.stream.feed;
/// <summary>
/// Applies a mapping function to each item. A null result drops the item.
/// </summary>
public class ItemMappingFeed : GroundedItemFeed {

    private readonly ItemMappingFunction function;


    /**
     * Create an ItemFeed that maps items, by applying a function to each item and passing on
     * the results that are not null
     *
     * @param result   the ItemFeed that will receive the delivered selected items
     * @param context  the XPath dynamic context
     * @param function For each item delivered to this ItemFeed, the item is passed to this function, and the
     *                 result (if any) is delivered to the result feed.
     *
     * @throws net.sf.saxon.trans.XPathException if a dynamic error occurs
     */

    public ItemMappingFeed(Expression expr, ItemFeed result, XPathContext context, ItemMappingFunction function)
        : base(expr, result, context) {
        this.function = function;
    }

    public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId) {
        if (!hasFailed()) {
            Item mapped = null;
            try {
                // If the function throws, the error goes to dynamicError; mapped stays null and
                // nothing is forwarded.
                mapped = function.mapItem(node);
            }
            catch (XPathException err) {
                dynamicError(err);
            }
            if (mapped != null) {
                // A streamed node must map to another streamed node, because its content events
                // are still to come and need a receiver.
                if (mapped is FleetingParentNode) {
                    return getResultFeed().startSelectedParentNode((FleetingParentNode) mapped, locationId);
                }
                else {
                    throw new AssertionError("Item mapping feed must map events to events");
                }
            }
        }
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
            Item mapped = null;
            try {
                mapped = function.mapItem(item);
            }
            catch (XPathException err) {
                dynamicError(err);
            }
            if (mapped != null) {
                getResultFeed().append(mapped);
            }
        }
    }

    /**
     * End of input
     */
    public override void close() {
        if (!hasFailed()) {
            base.close();
        }
    }
}
