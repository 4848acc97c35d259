/*
 * Streams index-of() over its first argument and emits the 1-based position of each incoming item
 * that compares equal to the search value. The comparer and search value are set up in open,
 * before any append. Each append then counts the item and writes its position downstream when it
 * matches.
 */
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.sort;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.stream.adjunct
{
    public class IndexOfStreamer : StreamingAdjunct, FeedMaker
    {

        public override FeedMaker getFeedMaker(int arg)
        {
            // Only argument 0 is streamed by this feed; other arguments use the default feed
            // maker.
            return arg == 0 ? this : getDefaultFeedMaker(arg);
        }

        public ItemFeed makeItemFeed(WatchManager watchManager,
                                         ItemFeed output, XPathContext context)
        {
            return new IndexOfFeed(getExpression(), output, context);
        }

        private class IndexOfFeed : ItemFeed
        {
            private AtomicValue search;
            private AtomicComparer comparer;
            private int count;

            internal IndexOfFeed(Expression expr, ItemFeed result, XPathContext context)
                : base(expr, result, context)
            {
            }

            public override void open(Terminator terminator)
            {
                base.open(terminator);
                SystemFunctionCall call = (SystemFunctionCall)getExpression();
                SystemFunction binding = call.getTargetFunction();
                // A call bound to IndexOf supplies its own comparer. Otherwise the last argument
                // is read as a collation name, resolved through the configuration, and combined
                // with the host language version into a GenericAtomicComparer.
                if (binding is IndexOf)
                {
                    comparer = ((IndexOf)binding).getAtomicComparer(getContext());
                }
                else
                {
                    string collationName = call.getArg(call.getArity() - 1).evaluateAsString(getContext()).ToString();
                    StringCollator collator = getContext().getConfiguration().getCollation(collationName);
                    if (collator == null)
                    {
                        dynamicError(new XPathException("Unknown collation " + collationName, "FOCH0002"));
                    }
                    int lang = getExpression().getRetainedStaticContext().getPackageData().getHostLanguageVersion();
                    comparer = new GenericAtomicComparer(collator, lang, getContext());
                }
                search = (AtomicValue)call.getArg(1).evaluateItem(getContext());
                // Positions restart at zero on each open, so the first appended item is reported
                // as 1. For example, items a, b, a searched for a give 1 and 3.
                count = 0;
            }

            public override void append(Item item)
            {
                // Once the feed has failed, further items are neither counted nor compared.
                if (!hasFailed())
                {
                    count++;
                    if (comparer.comparesEqual((AtomicValue)item, search))
                    {
                        getNextOutputter().append(new Int64Value(count));
                    }
                }
            }
        }
    }
}
