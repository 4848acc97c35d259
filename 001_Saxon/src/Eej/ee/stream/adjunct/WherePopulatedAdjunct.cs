using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.@event;
using Saxon.Hej.expr;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Adjunct that handles expressions that evaluate the <c>fn:where-populated</c> function,
    /// used in the context of streaming
    /// </summary>
    public class WherePopulatedAdjunct : TransmissionAdjunct
    {
        public override ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context)
        {
            return new WherePopulatedFeed(@out, context);
        }

        // Subclass to provide the filtering action

        private class WherePopulatedFeed : DelegatingFeed
        {
            internal WherePopulatedFeed(ItemFeed @out, XPathContext context)
                : base(new WherePopulatedOutputter(@out), context)
            {
            }

        }

    }
}
