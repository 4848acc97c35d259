namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;

    /// <summary>A <see cref="Callable"/> whose behaviour is supplied as a delegate.</summary>
    public class CallableDelegate : Callable
    {
        /// <summary>
        /// The delegate receives the caller's context and arguments unchanged and supplies the
        /// whole result.
        /// </summary>
        public delegate Sequence Lambda(XPathContext context, Sequence[] arguments);

        private readonly Lambda lambda;

        public CallableDelegate(Lambda lambda)
        {
            this.lambda = lambda;
        }

        /// <summary>
        /// Nothing is checked or converted here; arity and argument types are left to the delegate.
        /// </summary>
        public Sequence call(XPathContext context, Sequence[] arguments) => lambda(context, arguments);
    }
}
