namespace Saxon.Hej.expr.elab
{
    using Saxon.Hej.str;

    /// <summary>Evaluates an expression to a UnicodeString (or null for an absent value where the elaborator was asked for that).</summary>
    public delegate UnicodeString UnicodeStringEvaluator(XPathContext context);
}
