/*
 * Streams items-after() as a filtering feed. The predicate from argument 1 is evaluated once per
 * makeFilter call. The filter skips items up to and including the first one for which the
 * predicate returns true, then passes every later item.
 */
using Saxon.Eej.ee.stream.feed;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.stream.adjunct
{
    public class ItemsAfterStreamer : FilterFnStreamer
    {
        override public FilteringFeed.Filter makeFilter(XPathContext context, ItemFeed output)
        {
            FunctionItem arg = (FunctionItem)((SystemFunctionCall)getExpression()).getArg(1).evaluateItem(context);

            return new AfterFilter(context, arg);
        }

        private class AfterFilter : FilteringFeed.Filter
        {
            private XPathContext context;
            private FunctionItem function;
            internal bool started;

            public AfterFilter(XPathContext context, FunctionItem function)
            {
                this.context = context;
                this.function = function;
                started = false;
            }

            /// <summary>
            /// Once started, the predicate is no longer called. For example, for 1, 2, 3, 4 with a
            /// predicate true at 2, items 1 and 2 are skipped and 3 and 4 match.
            /// </summary>
            public FilteringFeed.FilterResult matches(Item item, int position) {
                if (started)
                {
                    return FilteringFeed.FilterResult.MATCHES;
                }
                if (((BooleanValue)function.call(context, new Sequence[] { item }).head()).getBooleanValue())
                {
                    started = true;
                }
                return FilteringFeed.FilterResult.SKIP;
            }
        }
    }
}
