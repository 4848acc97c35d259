namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.type;

    /// <summary>An anonymous function item of a given type whose body is a <see cref="Callable"/>.</summary>
    public class CallableFunction : AbstractFunction
    {
        private readonly Callable callable;
        private readonly FunctionItemType type;
        private string description = "anonymous callable function";

        public CallableFunction(CallableDelegate.Lambda lambda, FunctionItemType type)
        {
            callable = new CallableDelegate(lambda);
            this.type = type;
        }

        /// <summary>Sets the description used in diagnostics, returning this function.</summary>
        public CallableFunction withDescription(string description)
        {
            this.description = description;
            return this;
        }

        public override Sequence call(XPathContext context, Sequence[] arguments) => callable.call(context, arguments);

        public override FunctionItemType getFunctionItemType() => type;

        public override StructuredQName getFunctionName() => null;

        public override int getArity() => type.getArgumentTypes().Length;

        public override string getDescription() => description;
    }
}
