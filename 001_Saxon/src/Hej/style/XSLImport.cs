namespace Saxon.Hej.style
{
    /// <summary>xsl:import: the declarations of the imported module come in with a lower import precedence.</summary>
    public class XSLImport : XSLGeneralIncorporate
    {
    }
}
