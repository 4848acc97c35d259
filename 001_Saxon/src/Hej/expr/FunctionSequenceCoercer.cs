namespace Saxon.Hej.expr
{
    using Saxon.Ejava.util.function;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.functions;
    using Saxon.Hej.om;
    using Saxon.Hej.type;
    using Saxon.Hej.type.coercion;
    using Saxon.Hej.value;

    /// <summary>
    /// Function coercion: each function item of the operand is given the required function type, wrapped if it
    /// does not already have it; a call on the wrapper passes the arguments on (a function of fewer parameters,
    /// accepted where the required type allows reduced arity, gets the leading ones) and coerces the result to
    /// the required result type. An item that is not a function of a suitable arity is a type error.
    /// </summary>
    public sealed class FunctionSequenceCoercer : UnaryExpression
    {
        private readonly SpecificFunctionType requiredItemType;
        private readonly Supplier<RoleDiagnostic> role;

        public FunctionSequenceCoercer(Expression sequence, SpecificFunctionType requiredItemType, Supplier<RoleDiagnostic> role) : base(sequence)
        {
            this.requiredItemType = requiredItemType;
            this.role = role;
        }

        public SpecificFunctionType getRequiredItemType() => requiredItemType;

        protected override OperandRole getOperandRole() => OperandRole.NAVIGATE;

        public override string getExpressionName() => "fnCoercer";

        public override void export(Saxon.Hej.trace.ExpressionPresenter @out) =>
            exportElement(@out, new (string, string)[] {("as", requiredItemType.toExportString())}, (null, getBaseExpression()));

        public override ItemType getItemType() => requiredItemType;

        protected internal override int computeCardinality() => getBaseExpression().getCardinality();

        protected internal override int computeSpecialProperties() => 0;

        public override int getImplementationMethod() => ITERATE_METHOD;

        public override SequenceIterator iterate(XPathContext context)
        {
            CoercionRequest request = new CoercionRequest(SequenceType.one(requiredItemType), context.getConfiguration(), role, getLocation());
            return new ItemMappingIterator(getBaseExpression().iterate(context), ItemMapper.of(item => coerce(item, requiredItemType, request)));
        }

        public override Expression copy(RebindingMap rebindings)
        {
            FunctionSequenceCoercer c = new FunctionSequenceCoercer(getBaseExpression().copy(rebindings), requiredItemType, role);
            ExpressionTool.copyLocationInfo(this, c);
            return c;
        }

        /// <summary>The item coerced to the required function type; a type error if it is not a function of a suitable arity.</summary>
        public static FunctionItem coerce(Item item, SpecificFunctionType required, CoercionRequest request)
        {
            int arity = required.getArgumentTypes().Length;
            if (item is FunctionItem f && (f.getArity() == arity || required.isAcceptReducedArity() && f.getArity() < arity))
            {
                return f.getArity() == arity && required.matches(f) ? f : new CoercedFunction(f, required, request);
            }
            throw request.typeError(required, item);
        }

        /// <summary>A function item seen through a function type: the result of function coercion.</summary>
        public sealed class CoercedFunction : AbstractFunction
        {
            private readonly FunctionItem target;
            private readonly SpecificFunctionType type;
            private readonly CoercionRequest request;

            internal CoercedFunction(FunctionItem target, SpecificFunctionType type, CoercionRequest request)
            {
                this.target = target;
                this.type = type;
                this.request = request;
            }

            public FunctionItem getTargetFunction() => target;

            public override Sequence call(XPathContext context, Sequence[] arguments)
            {
                Sequence[] args = new Sequence[target.getArity()];
                System.Array.Copy(arguments, args, args.Length);
                return CoercionRules.forVersion(context.getConfiguration(), 40).coerce(SystemFunction.dynamicCall(target, context, args),
                    type.getResultType(), SequenceType.ANY_SEQUENCE, context.getConfiguration(),
                    () => new RoleDiagnostic(RoleDiagnostic.FUNCTION_RESULT, target.getDescription(), 0), request.getLocation());
            }

            public override FunctionItemType getFunctionItemType() => type;

            public override StructuredQName getFunctionName() => target.getFunctionName();

            public override int getArity() => type.getArgumentTypes().Length;

            public override string getDescription() => target.getDescription();
        }
    }
}
