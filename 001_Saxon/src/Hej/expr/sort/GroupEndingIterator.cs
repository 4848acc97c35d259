namespace Saxon.Hej.expr.sort
{
    using Saxon.Hej.om;
    using Saxon.Hej.pattern;

    /// <summary>The groups of group-ending-with: a group ends at each item that matches the pattern (and at the last item).</summary>
    public class GroupEndingIterator : GroupMatchingIterator
    {
        public GroupEndingIterator(SequenceIterator population, Pattern endPattern, XPathContext context)
        {
            bool ended = true;
            foreach (Item item in readPopulation(population, context))
            {
                if (ended)
                {
                    startGroup(item, null);
                }
                else
                {
                    groups[groups.Count - 1].Add(item);
                }
                ended = endPattern.matchesItem(item, context);
            }
        }
    }
}
