namespace Saxon.Hej.expr.elab
{
    using Saxon.Hej.@event;
    using Saxon.Hej.expr.instruct;

    /// <summary>Evaluates an expression in push mode, writing its result to an outputter; may return a tail call still to be run.</summary>
    public delegate TailCall PushEvaluator(Outputter output, XPathContext context);
}
