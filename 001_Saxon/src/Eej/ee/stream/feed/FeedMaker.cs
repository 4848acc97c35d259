using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;

namespace Saxon.Eej.ee.stream.feed
{
    /// <summary>
    /// The ItemFeedMaker class is responsible for creating a chain of ItemFeed
    /// (or FeedMaker) objects to handle a downwards path
    /// </summary>
    public interface FeedMaker
    {
        /// <summary>
        /// Create an {@link ItemFeed} - a destination to which items in a sequence
        /// may be written
        /// <param name="watchManager">The WatchManager whose task is to create watches
        /// and connect them to the right destinations</param>
        /// <param name="out">Destination for the items that make up the sequence</param>
        /// <param name="context">Run-time evaluation context</param>
        /// <returns> an {@link ItemFeed} - a destination to which items in a sequence
        /// may be written</returns>
        /// </summary>

        ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context);
    }
}
