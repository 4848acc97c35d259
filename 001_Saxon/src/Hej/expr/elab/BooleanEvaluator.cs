namespace Saxon.Hej.expr.elab
{
    /// <summary>Evaluates the effective boolean value of an expression.</summary>
    public delegate bool BooleanEvaluator(XPathContext context);
}
