namespace Saxon.Hej.expr
{
    using Saxon.Hej.expr.parser;

    /// <summary>A general comparison with the rules of XPath 2.0 and later.</summary>
    public class GeneralComparison20 : GeneralComparison
    {
        public GeneralComparison20(Expression p0, OperatorSymbol op, Expression p1) : base(p0, op, p1)
        {
        }

        protected internal override GeneralComparison getInverseComparison()
        {
            // The inverse swaps the operands and inverts the operator, so a < b becomes b > a.
            GeneralComparison20 gc = new GeneralComparison20(getRhsExpression(), OperatorInfo.inverse(@operator), getLhsExpression());
            gc.setRetainedStaticContext(getRetainedStaticContext());
            return gc;
        }

        public override Expression copy(RebindingMap rebindings)
        {
            GeneralComparison20 c = new GeneralComparison20(getLhsExpression().copy(rebindings), @operator, getRhsExpression().copy(rebindings));
            ExpressionTool.copyLocationInfo(this, c);
            c.setRetainedStaticContext(getRetainedStaticContext());
            c.comparer = comparer;
            // Fields set during analysis are copied too, so the copy compares the same way.
            c.singletonOperator = singletonOperator;
            c.runtimeCheckNeeded = runtimeCheckNeeded;
            c.comparisonCardinality = comparisonCardinality;
            return c;
        }
    }
}
