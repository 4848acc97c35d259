namespace Saxon.Hej.style
{
    /// <summary>xsl:next-match: the context item is processed by the next best template rule of the current mode.</summary>
    public class XSLNextMatch : XSLApplyImports
    {
        protected internal override bool mayContainFallback() => true;
    }
}
