namespace Saxon.Hej.functions.hof
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// F(a, ?, b): a call with "?" placeholders, giving a function item of the function that F evaluates to
    /// with the supplied arguments (coerced to the parameter types) bound and the placeholders left open.
    /// </summary>
    public class PartialApply : Expression
    {
        private readonly Operand target;
        private readonly Operand[] boundArgs;
        /// <summary>
        /// Placeholder positions in ascending order; boundArgs is null at exactly these positions.
        /// </summary>
        private readonly int[] placeholders;

        /// <param name="target">the expression giving the function</param>
        /// <param name="args">the arguments, null for each placeholder</param>
        public PartialApply(Expression target, Expression[] args)
        {
            this.target = new Operand(this, target, OperandRole.INSPECT);
            boundArgs = new Operand[args.Length];
            List<int> open = new List<int>();
            for (int i = 0; i < args.Length; i++)
            {
                // A null argument marks a "?" placeholder and gets no operand.
                if (args[i] == null)
                {
                    open.Add(i);
                }
                else
                {
                    boundArgs[i] = new Operand(this, args[i], OperandRole.NAVIGATE);
                }
            }
            placeholders = open.ToArray();
            // The location comes from the target expression here; copy() later overwrites it with
            // this expression's own.
            ExpressionTool.copyLocationInfo(target, this);
        }

        public override IEnumerable<Operand> operands()
        {
            List<Operand> list = new List<Operand> { target };
            // boundArgs holds null for each placeholder, hence the sparse list.
            list.AddRange(operandSparseList(boundArgs));
            return list;
        }

        public override string getExpressionName() => "partialApply";

        /// <summary>Export the target, then each argument in order, a placeholder as an empty placeholder element.</summary>
        public override void export(Saxon.Hej.trace.ExpressionPresenter @out)
        {
            @out.startElement(getExpressionName(), this);
            target.getChildExpression().export(@out);
            foreach (Operand a in boundArgs)
            {
                if (a == null)
                {
                    @out.startElement("placeholder");
                    @out.endElement();
                }
                else
                {
                    a.getChildExpression().export(@out);
                }
            }
            @out.endElement();
        }

        public override ItemType getItemType() => AnyFunctionType.getInstance();

        /// <summary>
        /// Always exactly one function item, whatever the arguments.
        /// </summary>
        protected internal override int computeCardinality() => StaticProperty.EXACTLY_ONE;

        public override Item evaluateItem(XPathContext context)
        {
            // The function is looked up by the total count of positions, bound and placeholder;
            // e.g. F(1, ?, 3) asks for arity 3.
            FunctionItem f = DynamicFunctionCall.evaluateFunction(target.getChildExpression(), boundArgs.Length, context, this);
            Sequence[] values = new Sequence[boundArgs.Length];
            for (int i = 0; i < values.Length; i++)
            {
                if (boundArgs[i] != null)
                {
                    // Bound arguments are evaluated eagerly, when the partial application itself
                    // is evaluated, and coerced to the type of parameter i of f; placeholder slots
                    // stay null.
                    values[i] = DynamicFunctionCall.coerceArgument(f, i, ExpressionTool.eagerEvaluate(boundArgs[i].getChildExpression(), context), context, this);
                }
            }
            // e.g. F(1, ?, 3) gives values [1, null, 3] and placeholders [1], a function of arity
            // 1.
            return new CurriedFunction(f, values, placeholders);
        }

        public override Expression copy(RebindingMap rebindings)
        {
            Expression[] args = new Expression[boundArgs.Length];
            for (int i = 0; i < args.Length; i++)
            {
                // Placeholders stay null, so the copy rebuilds the same placeholder positions.
                args[i] = boundArgs[i]?.getChildExpression().copy(rebindings);
            }
            PartialApply p = new PartialApply(target.getChildExpression().copy(rebindings), args);
            // The constructor took the target's location; this replaces it with this expression's
            // location.
            ExpressionTool.copyLocationInfo(this, p);
            return p;
        }
    }
}
