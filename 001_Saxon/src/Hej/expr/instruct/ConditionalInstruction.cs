namespace Saxon.Hej.expr.instruct
{
    /// <summary>Marks an expression that evaluates one of several actions chosen by a condition or a switch value.</summary>
    public interface ConditionalInstruction
    {
    }
}
