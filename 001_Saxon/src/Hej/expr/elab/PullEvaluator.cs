namespace Saxon.Hej.expr.elab
{
    using Saxon.Hej.om;

    /// <summary>Evaluates an expression in pull mode, returning an iterator over its result.</summary>
    public delegate SequenceIterator PullEvaluator(XPathContext context);
}
