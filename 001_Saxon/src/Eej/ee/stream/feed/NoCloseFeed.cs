using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.@event;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;
namespace Saxon.Eej.ee.stream.feed;
/// <summary>
/// Passes everything through but does not close the next feed, so the downstream consumer outlives
/// this input.
/// </summary>
public class NoCloseFeed : ItemFeed {

    public NoCloseFeed(ItemFeed parentFeed, XPathContext context) : base(parentFeed, context) {
    }

    /**
     * Open the ItemFeed for input.
     *
     * @param terminator we always create a new terminator for the node we're about to read:
     *                   the terminator identifies all pipelines reading the events of that node.
     * @throws net.sf.saxon.trans.XPathException if an error occurs
     */

    public override void open(Terminator terminator) {
        getResultFeed().open(terminator);
    }

    public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId) {
        return getResultFeed().startSelectedParentNode(node, locationId);
    }

    public override void append(Item item) {
        ((Receiver) getNextOutputter()).append(item);
    }

    /**
     * Notify the end of a parent node selected by the rules of this ItemFeed
     *
     * @throws net.sf.saxon.trans.XPathException if an error occurs
     */

    public override void endSelectedParentNode(Location locationId) {
        getResultFeed().endSelectedParentNode(locationId);
    }

    /**
     * End of input
     */
    public override void close() {
    }
}
