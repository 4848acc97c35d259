namespace Saxon.Hej.expr.elab
{
    /// <summary>Evaluates an expression to a string (or null for an absent value where the elaborator was asked for that).</summary>
    public delegate string StringEvaluator(XPathContext context);
}
