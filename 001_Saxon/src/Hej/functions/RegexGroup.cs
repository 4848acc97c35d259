namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.value;

    /// <summary>
    /// regex-group($n): a captured substring of the current match of xsl:analyze-string, as held in the
    /// dynamic context; the zero-length string if there is no current match or no such group.
    /// </summary>
    public class RegexGroup : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            UnicodeString[] groups = context.getCurrentRegexGroups();
            long n = ((IntegerValue)arguments[0].head()).longValue();
            return groups == null || n < 0 || n >= groups.Length || groups[n] == null ? StringValue.EMPTY_STRING : new StringValue(groups[n]);
        }
    }
}
