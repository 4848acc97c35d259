namespace Saxon.Hej.style
{
    /// <summary>xsl:override within xsl:use-package: declarations replacing components of the used package (as seen from this package).</summary>
    public class XSLOverride : StyleElement
    {
        protected internal override bool isPermittedChild(StyleElement parent) => parent is XSLUsePackage;
    }
}
