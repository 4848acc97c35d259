/*
 * Adapts a Lambda delegate to FeedMaker: makeItemFeed hands its watch manager, output feed and
 * context to the delegate and returns the feed it builds.
 */
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;

namespace Saxon.Eej.ee.stream.feed;

public class FeedMakerDelegate : FeedMaker
{
    private readonly Lambda @delegate;

    public FeedMakerDelegate(Lambda @delegate)
    {
        this.@delegate = @delegate;
    }

    public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context)
    {
        return @delegate.Invoke(watchManager, @out, context);
    }

    public delegate ItemFeed Lambda(WatchManager watchManager, ItemFeed @out, XPathContext context);
}
