namespace Saxon.Hej.expr.elab
{
    using Saxon.Hej.om;

    /// <summary>Evaluates an expression to a Sequence value.</summary>
    public interface SequenceEvaluator
    {
        Sequence evaluate(XPathContext context);
    }
}
