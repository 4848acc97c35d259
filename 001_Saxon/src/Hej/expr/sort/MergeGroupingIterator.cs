namespace Saxon.Hej.expr.sort
{
    using System.Collections.Generic;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>
    /// The groups of xsl:merge: the items of all the merge sources with equal merge keys, each item
    /// remembering the name of the source it came from.
    /// </summary>
    public class MergeGroupingIterator : GroupMatchingIterator
    {
        private readonly List<List<string>> sourceNames = new List<List<string>>();

        /// <summary>Add an item to the last group, or to a new group with the given merge key.</summary>
        public void add(Item item, string sourceName, AtomicSequence key, bool newGroup)
        {
            if (newGroup)
            {
                startGroup(item, key);
                sourceNames.Add(new List<string> { sourceName });
            }
            else
            {
                groups[groups.Count - 1].Add(item);
                sourceNames[sourceNames.Count - 1].Add(sourceName);
            }
        }

        /// <summary>The items of the current group that came from the named merge source.</summary>
        public GroundedValue currentGroup(string sourceName)
        {
            List<Item> items = new List<Item>();
            for (int i = 0; i < groups[position].Count; i++)
            {
                if (sourceNames[position][i] == sourceName)
                {
                    items.Add(groups[position][i]);
                }
            }
            return SequenceExtent.makeSequenceExtent(items);
        }
    }
}
