namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;

    /// <summary>fn:current-merge-key: the merge key of the group being processed by the innermost xsl:merge-action.</summary>
    public class CurrentMergeKey : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            return context.getCurrentMergeGroupIterator()?.getCurrentGroupingKey()
                ?? throw new XPathException("There is no current merge key", "XTDE3510", context);
        }
    }
}
