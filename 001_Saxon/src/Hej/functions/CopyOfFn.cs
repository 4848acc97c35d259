namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;

    /// <summary>copy-of($input?): deep copies of the nodes (other items unchanged), made by a CopyOf instruction.</summary>
    public class CopyOfFn : SystemFunction
    {
        public override Expression makeFunctionCall(params Expression[] arguments)
        {
            // With no argument, the context item is copied. The copy strips type annotations, as
            // Validation.STRIP requests.
            CopyOf c = new CopyOf(arguments.Length == 0 ? new ContextItemExpression() : arguments[0], true, Validation.STRIP, null, false);
            c.setRetainedStaticContext(getRetainedStaticContext());
            return c;
        }

        /// <summary>
        /// A dynamic call turns the supplied value into a literal, so the instruction built by
        /// makeFunctionCall works on that fixed value. Its results are read lazily.
        /// </summary>
        public override Sequence call(XPathContext context, Sequence[] arguments) =>
            new LazySequence(makeFunctionCall(arguments.Length == 0 ? new ContextItemExpression() : Literal.makeLiteral(arguments[0].materialize())).iterate(context));
    }
}
