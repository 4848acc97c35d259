/*
 * Streams items-before() as a filtering feed. Items match while the argument 1 predicate returns
 * false. DONE is returned from the first item for which the predicate returns true, and for every
 * call after it.
 */
using Saxon.Eej.ee.stream.feed;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.stream.adjunct
{
    public class ItemsBeforeStreamer : FilterFnStreamer
    {
        override public FilteringFeed.Filter makeFilter(XPathContext context, ItemFeed output)
        {

            FunctionItem function = (FunctionItem)((SystemFunctionCall)getExpression()).getArg(1).evaluateItem(context);

            return new BeforeFilter(context, function);
        }

        private class BeforeFilter : FilteringFeed.Filter
        {
            private XPathContext context;
            private FunctionItem function;
            internal bool found;

            public BeforeFilter(XPathContext context, FunctionItem function)
            {
                this.context = context;
                this.function = function;
                found = false;
            }

            /// <summary>
            /// The found flag keeps returning DONE without calling the predicate again. For
            /// example, for 1, 2, 3 with a predicate true at 2, only item 1 gets MATCHES.
            /// </summary>
            public FilteringFeed.FilterResult matches(Item item, int position)
            {
                if (found)
                {
                    return FilteringFeed.FilterResult.DONE;
                }
                else if (((BooleanValue)function.call(context, new Sequence[] { item }).head()).getBooleanValue())
                {
                    found = true;
                    return FilteringFeed.FilterResult.DONE;
                }
                else
                {
                    return FilteringFeed.FilterResult.MATCHES;
                }
            }
        }
    }
}
