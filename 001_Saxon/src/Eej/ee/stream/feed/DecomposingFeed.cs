using System.Collections.Generic;
using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.s9api;

namespace Saxon.Eej.ee.stream.feed;

/// <summary>
/// This is a feed used to deliver to the output destination the node that are the result
/// of running the trigger expressions with return-constructed-nodes=false. The root
/// nodes of these constructed nodes will typically be ComplexContentOutputters,
/// and the feed distributes the events to these complex content outputters. Since we
/// know that these only deal with nodes to be constructed, we can play fast and
/// loose with the checking on one-node-at-a-time etc
/// </summary>
public class DecomposingFeed : ItemFeed
{
    /// <summary>
    /// A stack of (boolean) flags, one for each open element, indicating whether the
    /// elements are document nodes
    /// </summary>
    private readonly Stack<bool> nodeKindStack = new Stack<bool>();

    /// <summary>
    /// Creates a decomposing feed
    /// </summary>
    /// <param name="receiver">the result feed to be wrapped</param>
    /// <param name="context">the dynamic context</param>
    public DecomposingFeed(Outputter receiver, XPathContext context) : base(receiver, context, true)
    {
    }

    /// <summary>
    /// Opening does nothing; the downstream outputters are assumed to be open already.
    /// </summary>
    public override void open(Terminator terminator)
    {
    }

    public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId)
    {
        bool isDoc = node is FleetingDocumentNode;
        nodeKindStack.Push(isDoc);

        if (isDoc)
        {
            getNextOutputter().startDocument(0);
        }
        else
        {
            FleetingElementNode fsn = (FleetingElementNode)node;
            getNextOutputter()
                .startElement(NameOfNode.makeName(fsn),
                    node.getSchemaType(), locationId, 0);
        }

        // Null tells the caller that there is no separate gatherer; child events come through
        // append and the other event methods of this feed.
        return null;
    }

    public override void append(Item item)
    {
        ((Receiver)getNextOutputter()).append(item);
    }

    public override void endSelectedParentNode(Location locationId)
    {
        bool isDoc =  nodeKindStack.Pop();
        if (isDoc)
        {
            getNextOutputter().endDocument();
        }
        else
        {
            getNextOutputter().endElement();
        }
    }

    /// <summary>
    /// Complete execution of this feed. This method is called by the {@link Watcher} when the input
    /// is exhausted.
    /// </summary>
    public override void close()
    {
    }
}
