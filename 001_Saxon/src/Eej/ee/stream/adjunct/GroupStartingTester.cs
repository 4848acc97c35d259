/*
 * Detects group boundaries for group-starting-with: the first notified item opens a group, and
 * each later item opens one when the pattern matches it as the local context item.
 */
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr;
using Saxon.Hej.pattern;


namespace Saxon.Eej.ee.stream.adjunct
{
    /**
     * A GroupBounaryTester for "group-starting-with" grouping
     */

    public class GroupStartingTester : GroupBoundaryTester
    {

        private int pos = 0;
        private readonly Pattern pattern;

        public GroupStartingTester(ForEachGroup expression, XPathContext context) : base(expression, context)
        {
            pattern = (Pattern)expression.getGroupingKey();
        }

        public override bool notifyItem()
        {
            // Short-circuiting means the pattern is never evaluated for the first item.
            return pos++ == 0 || pattern.matchesItem(getLocalContext().getContextItem(), getLocalContext());
        }
    }
}
