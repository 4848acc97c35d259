namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>fn:true: the boolean true.</summary>
    public class TrueFn : SystemFunction
    {
        /// <summary>
        /// Ignores the context and any arguments; the result is always the shared
        /// BooleanValue.TRUE.
        /// </summary>
        public override Sequence call(XPathContext context, Sequence[] arguments) => BooleanValue.TRUE;
    }
}
