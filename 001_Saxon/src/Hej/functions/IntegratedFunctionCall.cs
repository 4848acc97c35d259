namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>A static call on an integrated extension function.</summary>
    public class IntegratedFunctionCall : FunctionCall
    {
        private readonly StructuredQName name;
        private readonly ExtensionFunctionCall function;

        /// <summary>The arguments are supplied afterwards, with setArguments.</summary>
        public IntegratedFunctionCall(StructuredQName name, ExtensionFunctionCall function)
        {
            this.name = name;
            this.function = function;
        }

        public ExtensionFunctionCall getFunction() => function;

        public override StructuredQName getFunctionName() => name;

        /// <summary>
        /// This is the function item of this call's arity, built from the shared definition.
        /// </summary>
        public override FunctionItem getTargetFunction(XPathContext context) => function.getDefinition().asFunction(getArity());

        private SequenceType getResultType()
        {
            // The declared result type may depend on the static types of the actual arguments, so
            // each argument's item type and cardinality is passed on.
            SequenceType[] supplied = new SequenceType[getArity()];
            for (int i = 0; i < supplied.Length; i++)
            {
                Expression arg = getArg(i);
                supplied[i] = SequenceType.makeSequenceType(arg.getItemType(), arg.getCardinality());
            }
            return function.getDefinition().getResultType(supplied);
        }

        /// <summary>
        /// The result type is recomputed from the current arguments on every call, so it follows
        /// any rewriting of them.
        /// </summary>
        public override ItemType getItemType() => getResultType().getPrimaryType();

        protected internal override int computeCardinality() => getResultType().getCardinality();

        /// <summary>
        /// All arguments are evaluated before the extension is called.
        /// </summary>
        public override SequenceIterator iterate(XPathContext context) => function.call(context, evaluateArguments(context)).iterate();

        public override Item evaluateItem(XPathContext context) => function.call(context, evaluateArguments(context)).head();

        public override Expression copy(RebindingMap rebindings)
        {
            Expression[] args = getArguments();
            for (int i = 0; i < args.Length; i++)
            {
                // Each argument is copied with the same rebinding map, so variable references in
                // the copy follow the rebound declarations.
                args[i] = args[i].copy(rebindings);
            }
            // The copy shares the same ExtensionFunctionCall object.
            IntegratedFunctionCall c = new IntegratedFunctionCall(name, function);
            c.setArguments(args);
            ExpressionTool.copyLocationInfo(this, c);
            return c;
        }
    }
}
