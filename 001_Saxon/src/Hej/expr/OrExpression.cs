namespace Saxon.Hej.expr
{
    using Saxon.Hej.expr.parser;

    /// <summary>"A or B": true as soon as A is true, without evaluating B.</summary>
    public sealed class OrExpression : BooleanExpression
    {
        public OrExpression(Expression p0, Expression p1) : base(p0, OperatorSymbol.OR, p1)
        {
        }

        public override string getExpressionName() => "or";

        /// <summary>After optimizing the operands, the optimizer may merge equality tests on a common operand into one general comparison.</summary>
        public override Expression optimize(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
        {
            optimizeChildren(visitor, contextInfo);
            return visitor.obtainOptimizer().tryGeneralComparison(visitor, contextInfo, this) ?? this;
        }

        public override bool effectiveBooleanValue(XPathContext context)
        {
            return getLhsExpression().effectiveBooleanValue(context) || getRhsExpression().effectiveBooleanValue(context);
        }

        public override Expression copy(RebindingMap rebindings)
        {
            OrExpression o = new OrExpression(getLhsExpression().copy(rebindings), getRhsExpression().copy(rebindings));
            ExpressionTool.copyLocationInfo(this, o);
            o.setRetainedStaticContext(getRetainedStaticContext());
            return o;
        }
    }
}
