namespace Saxon.Hej.expr
{
    using System.Collections.Generic;
    using System.Linq;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.functions.hof;
    using Saxon.Hej.om;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// An inline function expression: evaluates to a function item for its user function. Variables of the
    /// enclosing expression used in the body are extra trailing parameters of the function; their values,
    /// the operands of this expression, are bound when the item is created, giving a closure.
    /// </summary>
    public class InlineFunction : Expression
    {
        private readonly UserFunction function;
        private readonly OperandArray captured;

        public InlineFunction(UserFunction function, Expression[] capturedValues)
        {
            this.function = function;
            captured = new OperandArray(this, capturedValues, OperandRole.NAVIGATE);
        }

        public UserFunction getFunction() => function;

        public override IEnumerable<Operand> operands() => captured;

        public override string getExpressionName() => "inlineFn";

        /// <summary>Export the function (as a function element, its captured variables being its last parameters), then the captured values.</summary>
        public override void export(Saxon.Hej.trace.ExpressionPresenter @out)
        {
            @out.startElement(getExpressionName(), this);
            function.export(@out);
            foreach (Operand o in captured)
            {
                o.getChildExpression().export(@out);
            }
            @out.endElement();
        }

        private int getDeclaredArity() => function.getArity() - captured.getNumberOfOperands();

        public override ItemType getItemType() => new SpecificFunctionType(
            System.Array.ConvertAll(function.getParameterDefinitions()[..getDeclaredArity()], p => p.getRequiredType()), function.getResultType());

        protected internal override int computeCardinality() => StaticProperty.EXACTLY_ONE;

        protected internal override int computeSpecialProperties() => StaticProperty.NO_NODES_NEWLY_CREATED;

        /// <summary>The body keeps the retained static context of the expression that contains it.</summary>
        public override void setRetainedStaticContext(RetainedStaticContext rsc)
        {
            base.setRetainedStaticContext(rsc);
            ExpressionTool.setDeepRetainedStaticContext(function.getBody(), rsc);
        }

        public override Expression simplify()
        {
            function.setBody(function.getBody().simplify());
            return base.simplify();
        }

        /// <summary>Type-check the body with no focus, against the declared result type, and give it its stack frame.</summary>
        public override Expression typeCheck(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
        {
            typeCheckChildren(visitor, contextInfo);
            Expression body = function.getBody().typeCheck(visitor, noFocus());
            function.setBody(new TypeChecker().staticTypeCheck(body, function.getResultType(),
                () => new RoleDiagnostic(RoleDiagnostic.FUNCTION_RESULT, "inline function", 0), visitor));
            allocateSlots();
            return this;
        }

        public override Expression optimize(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
        {
            optimizeChildren(visitor, contextInfo);
            function.setBody(function.getBody().optimize(visitor, noFocus()));
            allocateSlots();
            return this;
        }

        private static ContextItemStaticInfo noFocus() => new ContextItemStaticInfo(ErrorType.getInstance(), type.Optionality.ABSENT);

        private void allocateSlots()
        {
            SlotManager map = new SlotManager(function.getArity());
            ExpressionTool.allocateSlots(function.getBody(), function.getArity(), map);
            function.setStackFrameMap(map);
        }

        /// <summary>The user function itself, or a closure binding the captured values.</summary>
        public override Item evaluateItem(XPathContext context)
        {
            int n = captured.getNumberOfOperands();
            if (n == 0)
            {
                return function;
            }
            int declared = getDeclaredArity();
            Sequence[] bound = new Sequence[function.getArity()];
            for (int i = 0; i < n; i++)
            {
                bound[declared + i] = ExpressionTool.eagerEvaluate(captured.getOperandExpression(i), context);
            }
            return new CurriedFunction(function, bound, Enumerable.Range(0, declared).ToArray());
        }

        public override Expression copy(RebindingMap rebindings)
        {
            InlineFunction f = new InlineFunction(function, System.Array.ConvertAll(captured.getExpressions(), e => e.copy(rebindings)));
            ExpressionTool.copyLocationInfo(this, f);
            return f;
        }

        public override string toShortString() => "function(...) {...}";
    }
}
