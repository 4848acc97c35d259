namespace Saxon.Hej.style
{
    /// <summary>xsl:include: the declarations of the included module are treated as if they stood in place of it.</summary>
    public class XSLInclude : XSLGeneralIncorporate
    {
    }
}
