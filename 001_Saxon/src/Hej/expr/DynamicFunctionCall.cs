namespace Saxon.Hej.expr
{
    using System.Collections.Generic;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.functions;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.type.coercion;
    using Saxon.Hej.value;

    /// <summary>
    /// F(args) where F is an expression: F must be a single function item (a map or array included) of the
    /// arity given; each argument is coerced to the function's declared parameter type by the call.
    /// </summary>
    public class DynamicFunctionCall : Expression
    {
        private readonly Operand target;
        private readonly OperandArray arguments;

        public DynamicFunctionCall(Expression target, Expression[] args)
        {
            // The target is only inspected; the arguments use the navigation role.
            this.target = new Operand(this, target, OperandRole.INSPECT);
            arguments = new OperandArray(this, args, OperandRole.NAVIGATE);
            // The call takes its location from the target expression.
            ExpressionTool.copyLocationInfo(target, this);
        }

        public Expression getTarget() => target.getChildExpression();

        public OperandArray getOperanda() => arguments;

        public override IEnumerable<Operand> operands()
        {
            // The target comes first, then the arguments in call order.
            List<Operand> list = new List<Operand> { target };
            list.AddRange(arguments);
            return list;
        }

        public override string getExpressionName() => "dynamicCall";

        /// <summary>
        /// The static result type is known only when the target is typed as a function item with a
        /// declared result type; otherwise it is any item.
        /// </summary>
        public override ItemType getItemType() =>
            getTarget().getItemType() is FunctionItemType f && f.getResultType() != null ? f.getResultType().getPrimaryType() : AnyItemType.INSTANCE;

        protected internal override int computeCardinality() =>
            getTarget().getItemType() is FunctionItemType f && f.getResultType() != null ? f.getResultType().getCardinality() : StaticProperty.ALLOWS_ZERO_OR_MORE;

        /// <summary>The single function item the target expression gives, with the arity required (XPTY0004 otherwise).</summary>
        internal static FunctionItem evaluateFunction(Expression exp, int arity, XPathContext context, Expression caller)
        {
            SequenceIterator iter = exp.iterate(context);
            Item item = iter.next();
            // An empty target, a non-function item and more than one item all raise the same
            // error. The second item is read only to detect "more than one".
            if (!(item is FunctionItem f) || iter.next() != null)
            {
                throw new XPathException("The target of a dynamic function call must be a single function item", "XPTY0004", caller.getLocation()).asTypeError();
            }
            if (f.getArity() != arity)
            {
                // Example message: "... has arity 2, but is called with 1 argument".
                throw new XPathException("The function " + f.getDescription() + " has arity " + f.getArity() + ", but is called with "
                    + arity + " argument" + (arity == 1 ? "" : "s"), "XPTY0004", caller.getLocation()).asTypeError();
            }
            return f;
        }

        /// <summary>A supplied argument value coerced to the type of parameter n of the function.</summary>
        internal static Sequence coerceArgument(FunctionItem f, int n, Sequence value, XPathContext context, Expression caller)
        {
            SequenceType[] types = f.getFunctionItemType().getArgumentTypes();
            // With no declared parameter type, the value is passed on as supplied.
            if (types == null || types[n] == null)
            {
                return value;
            }
            // Falls back to 31 when the caller has no package data.
            int version = caller.getPackageData()?.getHostLanguageVersion() ?? 31;
            // The role is given as a supplier, so the diagnostic is built only when coerce invokes
            // it.
            return CoercionRules.forVersion(context.getConfiguration(), version).coerce(value, types[n], SequenceType.ANY_SEQUENCE,
                context.getConfiguration(), () => new RoleDiagnostic(RoleDiagnostic.FUNCTION, f.getDescription(), n), caller.getLocation());
        }

        public override SequenceIterator iterate(XPathContext context)
        {
            int arity = arguments.getNumberOfOperands();
            FunctionItem f = evaluateFunction(getTarget(), arity, context, this);
            Sequence[] values = new Sequence[arity];
            for (int i = 0; i < arity; i++)
            {
                // Arguments are evaluated eagerly and in order, after the target has been checked,
                // so a bad target raises its error before any argument runs.
                values[i] = coerceArgument(f, i, ExpressionTool.eagerEvaluate(arguments.getOperandExpression(i), context), context, this);
            }
            try
            {
                return SystemFunction.dynamicCall(f, context, values).iterate();
            }
            catch (XPathException e)
            {
                // Errors from the called function take this call's location if they have none.
                throw e.maybeWithLocation(getLocation());
            }
        }

        public override Expression copy(RebindingMap rebindings)
        {
            DynamicFunctionCall c = new DynamicFunctionCall(getTarget().copy(rebindings), System.Array.ConvertAll(arguments.getExpressions(), a => a.copy(rebindings)));
            ExpressionTool.copyLocationInfo(this, c);
            return c;
        }

        public override string toShortString() => getTarget().toShortString() + "(...)";
    }
}
