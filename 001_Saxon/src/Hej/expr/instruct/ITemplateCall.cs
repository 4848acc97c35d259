namespace Saxon.Hej.expr.instruct
{
    /// <summary>An instruction that invokes templates with parameters (xsl:apply-templates, xsl:call-template, xsl:next-match, ...).</summary>
    public interface ITemplateCall
    {
        WithParam[] getActualParams();

        WithParam[] getTunnelParams();
    }
}
