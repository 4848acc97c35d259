namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>
    /// regex-group($n): a captured substring of the current match of xsl:analyze-string. The
    /// stylesheet compiler binds the calls within xsl:matching-substring to the match; elsewhere
    /// there are no captured substrings, and the result is the zero-length string.
    /// </summary>
    public class RegexGroup : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments) => StringValue.EMPTY_STRING;
    }
}
