namespace Saxon.Hej.expr
{
    /// <summary>
    /// An action applied to each expression of a tree by ExpressionTool.processExpressionTree;
    /// returning true stops the walk.
    /// </summary>
    public delegate bool ExpressionAction(Expression expression, object result);
}
