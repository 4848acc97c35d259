namespace Saxon.Hej.expr.instruct
{
    /// <summary>Marks an expression that evaluates one of several alternatives chosen by conditions (xsl:choose, switch).</summary>
    public interface ConditionalInstruction
    {
    }
}
