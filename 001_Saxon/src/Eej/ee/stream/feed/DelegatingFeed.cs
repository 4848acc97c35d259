using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.om;

namespace Saxon.Eej.ee.stream.feed;

/// <summary>
/// This Feed delegates its output to a ProxyOutputter. The delegate may be an ItemFeed. This class is
/// used for streamed copy-of, where the result needs to be post-processed before sending it to the destination,
/// for example if schema validation is required. If the ProxyOutputter is re-pointed after the
/// output has been generated (but before close()) then the results are sent to the new destination, not
/// the old. This is intended to eliminate the need for content to be buffered before sending it to its
/// final destination, in cases where the decision of whether to buffer cannot be taken until after some
/// content has been received.
/// </summary>
public abstract class DelegatingFeed : ItemFeed
{
    public DelegatingFeed(ProxyOutputter proxy, XPathContext context)
        : base(proxy, context, true)
    {
    }

    public override ItemFeed getResultFeed()
    {
        return (ItemFeed)((ProxyOutputter)getNextOutputter()).getNextOutputter();
    }

    public override void append(Item item)
    {
        ((ProxyOutputter)getNextOutputter()).append(item);
    }
}
