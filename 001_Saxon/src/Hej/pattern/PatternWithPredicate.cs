namespace Saxon.Hej.pattern
{
    using Saxon.Hej.expr;

    /// <summary>A pattern consisting of some other condition qualified by a predicate.</summary>
    public interface PatternWithPredicate
    {
        Expression getPredicate();
    }
}
