namespace Saxon.Hej.expr.sort
{
    using Saxon.Hej.om;
    using Saxon.Hej.pattern;

    /// <summary>The groups of group-starting-with: a new group begins at each item that matches the pattern (and at the first item).</summary>
    public class GroupStartingIterator : GroupMatchingIterator
    {
        public GroupStartingIterator(SequenceIterator population, Pattern startPattern, XPathContext context)
        {
            foreach (Item item in readPopulation(population, context))
            {
                if (groups.Count == 0 || startPattern.matchesItem(item, context))
                {
                    startGroup(item, null);
                }
                else
                {
                    groups[groups.Count - 1].Add(item);
                }
            }
        }
    }
}
