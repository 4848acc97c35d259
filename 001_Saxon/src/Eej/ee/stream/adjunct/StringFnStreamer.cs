using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;

namespace Saxon.Eej.ee.stream.adjunct
{
    /**
     * Streaming adjunct in the form of an event-handler for the string() function
     */
    public class StringFnStreamer : ComposingAdjunct
    {

        /// <summary>
        /// The string value of the streamed input is composed by a StringValueFeed.
        /// </summary>
        public override ItemFeed makeComposingAction(WatchManager watchManager, ItemFeed @out, XPathContext context) {
            return new StringValueFeed(@out, context);
        }

        public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context) {
            return new StringValueFeed(@out, context);
        }
        
    }
}
