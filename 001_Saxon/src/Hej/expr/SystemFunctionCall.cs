namespace Saxon.Hej.expr
{
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.functions;
    using Saxon.Hej.type;

    /// <summary>A static call on a built-in function; its type and properties come from the function's definition.</summary>
    public class SystemFunctionCall : StaticFunctionCall
    {
        public SystemFunctionCall(SystemFunction target, Expression[] arguments) : base(target, arguments)
        {
        }

        public override SystemFunction getTargetFunction() => (SystemFunction)base.getTargetFunction();

        public override string getExpressionName() => "sysFuncCall";

        public override ItemType getItemType() => getTargetFunction().getResultItemType(getArguments());

        protected internal override int computeCardinality() => getTargetFunction().getCardinality(getArguments());

        protected internal override int computeSpecialProperties() => getTargetFunction().getSpecialProperties(getArguments());

        public override string getStreamerName() => getTargetFunction().getStreamerName();

        /// <summary>Optimizes the arguments, then lets the function rewrite the call.</summary>
        public override Expression optimize(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
        {
            Expression e = base.optimize(visitor, contextInfo);
            if (e != this)
            {
                return e;
            }
            return getTargetFunction().makeOptimizedFunctionCall(visitor, contextInfo, getArguments()) ?? this;
        }

        public override Expression copy(RebindingMap rebindings)
        {
            Expression[] args = getArguments();
            for (int i = 0; i < args.Length; i++)
            {
                args[i] = args[i].copy(rebindings);
            }
            Expression c = getTargetFunction().makeFunctionCall(args);
            ExpressionTool.copyLocationInfo(this, c);
            return c;
        }
    }
}
