namespace Saxon.Hej.expr
{
    using Saxon.Hej.om;

    /// <summary>The first item of its base sequence, E[1], reading no further than that item.</summary>
    public class FirstItemExpression : UnaryExpression
    {
        public override string getStreamerName() => "FirstItemExpression";

        private FirstItemExpression(Expression @base) : base(@base)
        {
        }

        /// <summary>An expression for the first item of <paramref name="base"/> (the base itself if it already is one).</summary>
        public static Expression makeFirstItemExpression(Expression @base) =>
            @base is FirstItemExpression ? @base : new FirstItemExpression(@base);

        protected override OperandRole getOperandRole() => OperandRole.SAME_FOCUS_ACTION;

        public override string getExpressionName() => "first";

        protected internal override int computeCardinality() => getBaseExpression().getCardinality() & ~StaticProperty.ALLOWS_MANY;

        public override Item evaluateItem(XPathContext context)
        {
            SequenceIterator iter = getBaseExpression().iterate(context);
            Item result = iter.next();
            iter.close();
            return result;
        }

        public override Expression copy(RebindingMap rebindings)
        {
            FirstItemExpression f = new FirstItemExpression(getBaseExpression().copy(rebindings));
            ExpressionTool.copyLocationInfo(this, f);
            return f;
        }

        public override string toShortString() => getBaseExpression().toShortString() + "[1]";
    }
}
