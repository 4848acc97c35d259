using Saxon.Eej.ee.stream.watch;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.@event;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;
using Saxon.Hej.tree.iter;
namespace Saxon.Eej.ee.stream.feed;
/// <summary>
/// Discards everything. Its outputter is a sink, so closing it still reaches a valid end.
/// </summary>
public class SinkFeed : ItemFeed {

    public SinkFeed(XPathContext context)
        : base(new SinkOutputter(), context, true) {
    }

    /**
     * Open the ItemFeed for input.
     *
     * @param terminator we always create a new terminator for the node we're about to read:
     *                   the terminator identifies all pipelines reading the events of that node.
     * @throws net.sf.saxon.trans.XPathException if an error occurs
     */

    public override void open(Terminator terminator) {
    }

    /**
     * Accept an item and discard it
     *
     * @param item the item to be discarded
     */
    public override void append(Item item) {
    }

    /// <summary>
    /// Tells callers that append is supported, even though appended items are discarded.
    /// </summary>
    public override bool handlesAppend() {
        return true;
    }
}
