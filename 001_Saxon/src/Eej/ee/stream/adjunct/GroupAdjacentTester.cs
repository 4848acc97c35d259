using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;

namespace Saxon.Eej.ee.stream.adjunct
{
    /**
     * A GroupBoundaryTester applies when the position of the group boundary can be deduced
     * from the grouping key. It applies to "group starting", "group ending", and "group adjacent"
     * grouping.
     */
    public class GroupAdjacentTester : GroupBoundaryTester {

        /*@Nullable*/
    private Saxon.Hej.expr.sort.CompositeAtomicKey currentGroupingComparisonKey;

        /// <summary>
        /// Collation and implicit timezone are captured once, so every key in this grouping is
        /// compared under the same rules.
        /// </summary>
        public GroupAdjacentTester(Saxon.Hej.expr.instruct.ForEachGroup expression, Saxon.Hej.expr.XPathContext context) : base(expression, context)
        {
            collator = expression.getCollation();
            implicitTimezone = context.getImplicitTimezone();
        }

        private readonly Saxon.Hej.lib.StringCollator collator;

        /**
         * Working AtomicSequence representing the grouping key of the current group
         */
        private /*@Nullable*/ Saxon.Hej.om.AtomicSequence currentGroupingKey;
        private readonly int implicitTimezone;

        public override bool notifyItem()
        {
            ForEachGroup controller = getControllingExpression();
            Expression groupingKeyExpression = controller.getGroupingKey();
            IList<Saxon.Hej.expr.sort.AtomicMatchKey> sequence = new List<Saxon.Hej.expr.sort.AtomicMatchKey>();
            // The key is materialised as an array because it is both compared now and may be kept
            // as the current grouping key.
            Saxon.Hej.om.AtomicArray thisGroup = new Saxon.Hej.om.AtomicArray(groupingKeyExpression.iterate(getLocalContext()));
            foreach (Saxon.Hej.value.AtomicValue val in thisGroup)
            {
                // Each atomic value becomes a match key under the collation and timezone, so
                // values that compare equal give equal keys.
                sequence.Add(val.getXPathMatchKey(collator, implicitTimezone, 31));
            }
            Saxon.Hej.expr.sort.CompositeAtomicKey newGroupingComparisonKey =
                new Saxon.Hej.expr.sort.CompositeAtomicKey(sequence);
            // The first item always starts a group because no previous key exists.
            bool isNewGroup = currentGroupingComparisonKey == null ||
                !currentGroupingComparisonKey.Equals(newGroupingComparisonKey);
            // The comparison key is replaced even when equal; the stored grouping key changes only
            // at a new group, so it stays the key of the group's first item.
            currentGroupingComparisonKey = newGroupingComparisonKey;
            if (isNewGroup)
            {
                currentGroupingKey = thisGroup;
            }
            return isNewGroup;
        }

        /**
        * Return the current grouping key, this is required for group-adjacent=... grouping
        * it is invoked at the start of each new group to set up the current-grouping-key() function.
        */
        public Saxon.Hej.om.AtomicSequence getCurrentGroupingKey()
        {
            return currentGroupingKey;
        }

    }
}
