namespace Saxon.Hej.expr
{
    /// <summary>An expression that evaluates its action once for each item its select expression yields, with that item as the focus.</summary>
    public interface ContextSwitchingExpression
    {
        Expression getSelectExpression();

        Expression getActionExpression();

        System.Collections.Generic.IEnumerable<Operand> operands();

        string toShortString();
    }
}
