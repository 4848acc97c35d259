/*
 * Streams items-until() as a filtering feed. It matches items up to and including the first one
 * for which the argument 1 predicate returns true, then returns DONE for every later call.
 */
using Saxon.Eej.ee.stream.feed;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.stream.adjunct
{
    public class ItemsUntilStreamer : FilterFnStreamer
    {
        override public FilteringFeed.Filter makeFilter(XPathContext context, ItemFeed output)
        {
            FunctionItem function = (FunctionItem)((SystemFunctionCall)getExpression()).getArg(1).evaluateItem(context);

            return new UntilFilter(context, function);
        }

        private class UntilFilter : FilteringFeed.Filter
        {
            private XPathContext context;
            private FunctionItem function;
            internal bool found;

            public UntilFilter(XPathContext context, FunctionItem function)
            {
                this.context = context;
                this.function = function;
                found = false;
            }

            public FilteringFeed.FilterResult matches(Item item, int position)
            {
                if (found)
                {
                    return FilteringFeed.FilterResult.DONE;
                }
                else if (((BooleanValue)function.call(context, new Sequence[] { item }).head()).getBooleanValue())
                {
                    found = true;
                }
                // The item that satisfies the predicate still returns MATCHES; DONE comes only
                // from the next call. For example, for 1, 2, 3 with a predicate true at 2, items 1
                // and 2 match.
                return FilteringFeed.FilterResult.MATCHES;
            }
        }
    }
}
