namespace Saxon.Hej.expr
{
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.functions;
    using Saxon.Hej.functions.registry;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;

    /// <summary>A static call on a built-in function; its type and properties come from the function's definition.</summary>
    public class SystemFunctionCall : StaticFunctionCall
    {
        public SystemFunctionCall(SystemFunction target, Expression[] arguments) : base(target, arguments)
        {
        }

        public override SystemFunction getTargetFunction() => (SystemFunction)base.getTargetFunction();

        public override string getExpressionName() => "sysFuncCall";

        public override void export(Saxon.Hej.trace.ExpressionPresenter @out) => exportCall(@out);

        public override bool isCallOn(System.Type function) => function.IsInstanceOfType(getTargetFunction());

        /// <summary>A call on fn:error is vacuous: it never returns a value.</summary>
        public override bool isVacuousExpression() => isCallOn(typeof(functions.Error));

        /// <summary>A call on fn:put is an updating expression.</summary>
        public override bool isUpdatingExpression() => isCallOn(typeof(Put)) || base.isUpdatingExpression();

        public override ItemType getItemType() => getTargetFunction().getResultItemType(getArguments());

        protected internal override int computeCardinality() => getTargetFunction().getCardinality(getArguments());

        protected internal override int computeSpecialProperties() => getTargetFunction().getSpecialProperties(getArguments());

        public override int getIntrinsicDependencies() => getTargetFunction().getIntrinsicDependencies();

        public override string getStreamerName() => getTargetFunction().getStreamerName();

        public override elab.Elaborator getElaborator() => getTargetFunction().getElaborator();

        /// <summary>
        /// Optimizes the arguments, then lets the function rewrite the call (first, if it is marked CTRL). A call whose
        /// arguments are all literals is evaluated now, unless the function is marked LATE or CTRL; if that fails the call is kept, so
        /// the error is raised only if it is evaluated at run time.
        /// </summary>
        public override Expression optimize(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
        {
            int properties = getTargetFunction().getDetails().properties;
            if ((properties & BuiltInFunctionSet.CTRL) != 0)
            {
                Expression first = getTargetFunction().makeOptimizedFunctionCall(visitor, contextInfo, getArguments());
                if (first != null)
                {
                    return first.optimize(visitor, contextInfo);
                }
            }
            Expression e = base.optimize(visitor, contextInfo);
            if (e != this)
            {
                return e;
            }
            Expression rewritten = getTargetFunction().makeOptimizedFunctionCall(visitor, contextInfo, getArguments());
            if (rewritten != null)
            {
                return rewritten;
            }
            if ((properties & (BuiltInFunctionSet.LATE | BuiltInFunctionSet.CTRL)) == 0 && getIntrinsicDependencies() == 0 && visitor.getStaticContext() != null)
            {
                foreach (Expression arg in getArguments())
                {
                    if (!(arg is Literal))
                    {
                        return this;
                    }
                }
                try
                {
                    return Literal.makeLiteral(SequenceTool.toGroundedValue(iterate(visitor.getStaticContext().makeEarlyEvaluationContext())), this);
                }
                catch (XPathException)
                {
                    return this;
                }
                catch (UncheckedXPathException)
                {
                    return this;
                }
            }
            return this;
        }

        public override Expression copy(RebindingMap rebindings)
        {
            Expression[] args = copyArguments(rebindings);
            Expression c = getTargetFunction().makeFunctionCall(args);
            ExpressionTool.copyLocationInfo(this, c);
            return c;
        }
    }
}
