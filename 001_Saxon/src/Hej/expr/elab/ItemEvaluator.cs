namespace Saxon.Hej.expr.elab
{
    using Saxon.Hej.om;

    /// <summary>Evaluates an expression whose result is at most one item, returning the item or null.</summary>
    public delegate Item ItemEvaluator(XPathContext context);
}
