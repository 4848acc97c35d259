namespace Saxon.Hej.style
{
    /// <summary>xsl:merge-key: one key of a merge source, with the attributes of xsl:sort (other than stable).</summary>
    public class XSLMergeKey : XSLSort
    {
        protected internal override bool isPermittedChild(StyleElement parent) => parent is XSLMergeSource;
    }
}
