namespace Saxon.Hej.style
{
    /// <summary>
    /// Marks an instruction (xsl:array, xsl:record, ...) that, as the only content of a variable with
    /// no as attribute, gives the variable its own value instead of a temporary document.
    /// </summary>
    public interface AutoDocumentInhibitor
    {
    }
}
