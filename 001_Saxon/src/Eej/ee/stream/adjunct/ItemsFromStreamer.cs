/*
 * Streams items-from() as a filtering feed. It skips items until the argument 1 predicate first
 * returns true, then matches that item and all following ones.
 */
using Saxon.Eej.ee.stream.feed;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.stream.adjunct
{
    public class ItemsFromStreamer : FilterFnStreamer
    {
        override public FilteringFeed.Filter makeFilter(XPathContext context, ItemFeed output)
        {
            FunctionItem function = (FunctionItem)((SystemFunctionCall)getExpression()).getArg(1).evaluateItem(context);

            return new FromFilter(context, function);
        }

        private class FromFilter : FilteringFeed.Filter
        {
            private XPathContext context;
            private FunctionItem function;
            internal bool started;

            public FromFilter(XPathContext context, FunctionItem function)
            {
                this.context = context;
                this.function = function;
                started = false;
            }

            public FilteringFeed.FilterResult matches(Item item, int position)
            {
                // The short-circuit OR stops calling the predicate once started. For example, for
                // 1, 2, 3 with a predicate true at 2, item 1 is skipped and items 2 and 3 match.
                if (started ||
                    ((BooleanValue)function.call(context, new Sequence[] { item }).head()).getBooleanValue())
                {
                    started = true;
                    return FilteringFeed.FilterResult.MATCHES;
                }
                else
                {
                    return FilteringFeed.FilterResult.SKIP;
                }
            }
        }
    }
}
