namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.sort;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;

    /// <summary>fn:current-merge-group: the items of the group being processed by the innermost xsl:merge-action, or those of one named merge source.</summary>
    public class CurrentMergeGroup : SystemFunction
    {
        public override string getStreamerName() => "CurrentMergeGroup";

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            MergeGroupingIterator groups = context.getCurrentMergeGroupIterator()
                ?? throw new XPathException("There is no current merge group", "XTDE3480", context);
            return arguments.Length == 0 ? groups.currentGroup() : groups.currentGroup(arguments[0].head().getStringValue());
        }
    }
}
