namespace Saxon.Hej.style
{
    /// <summary>xsl:on-non-empty: content delivered only if the rest of the sequence constructor delivers something.</summary>
    public class XSLOnNonEmpty : XSLOnEmpty
    {
    }
}
