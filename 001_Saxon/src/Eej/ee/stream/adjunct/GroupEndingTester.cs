/*
 * Detects group boundaries for group-ending-with: an item starts a new group when the item before
 * it matched the pattern. The flag begins true, so the first item starts one too.
 */
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr;
using Saxon.Hej.pattern;

namespace Saxon.Eej.ee.stream.adjunct
{
    /**
     * A GroupBounaryTester for "group-ending-with" grouping
     */

    public class GroupEndingTester : GroupBoundaryTester
    {

        private bool foundEndingItem = true;
        private readonly Pattern pattern;

        public GroupEndingTester(ForEachGroup expression, XPathContext context) : base(expression, context)
        {
            pattern = (Pattern)expression.getGroupingKey();
        }

        public override bool notifyItem()
        {
            bool result = foundEndingItem;
            // A matching item closes its own group, so its match is kept for the following call.
            foundEndingItem = pattern.matchesItem(getLocalContext().getContextItem(), getLocalContext());
            return result;
        }
    }
}
