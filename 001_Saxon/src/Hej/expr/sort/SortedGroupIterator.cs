namespace Saxon.Hej.expr.sort
{
    using System.Collections.Generic;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>
    /// The groups of another group iterator, in the order of their sort keys (xsl:sort within
    /// xsl:for-each-group): each key is evaluated with the group's first item as focus and the group
    /// as current group.
    /// </summary>
    public class SortedGroupIterator : GroupMatchingIterator
    {
        public SortedGroupIterator(XPathContext context, GroupIterator baseIterator, SortKeyDefinitionList sortKeys)
        {
            XPathContextMajor c = context.newContext();
            FocusIterator focus = c.trackFocus(baseIterator);
            c.setCurrentGroupIterator(baseIterator);
            List<List<Item>> allGroups = new List<List<Item>>();
            List<AtomicSequence> allKeys = new List<AtomicSequence>();
            List<AtomicValue[]> keyValues = new List<AtomicValue[]>();
            while (focus.next() != null)
            {
                allGroups.Add(new List<Item>(baseIterator.currentGroup().asIterable()));
                allKeys.Add(baseIterator.getCurrentGroupingKey());
                keyValues.Add(sortKeys.evaluateKeys(c));
            }
            foreach (int i in SortKeyDefinitionList.sortOrder(keyValues, sortKeys.makeComparators(context)))
            {
                groups.Add(allGroups[i]);
                if (allKeys[i] != null)
                {
                    keys.Add(allKeys[i]);
                }
            }
        }
    }
}
