namespace Saxon.Hej.expr.elab
{
    /// <summary>Evaluates an updating expression, adding its update actions to a pending update list.</summary>
    public delegate void UpdateEvaluator(XPathContext context, PendingUpdateList pul);
}
