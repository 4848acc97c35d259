namespace Saxon.Hej.expr
{
    using Saxon.Hej.om;

    /// <summary>Something that can be called with a dynamic context and argument values, such as a function.</summary>
    public interface Callable
    {
        Sequence call(XPathContext context, Sequence[] arguments);
    }
}
