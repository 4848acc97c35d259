namespace Saxon.Hej.expr.instruct
{
    using Saxon.Hej.@event;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>xsl:where-populated: the result of its content less the items deemed empty (see <see cref="WherePopulatedOutputter.isDeemedEmpty"/>).</summary>
    public class WherePopulated : UnaryExpression
    {
        public WherePopulated(Expression @base) : base(@base)
        {
        }

        protected override OperandRole getOperandRole() => OperandRole.SAME_FOCUS_ACTION;

        public override string getExpressionName() => "wherePopulated";

        public override string getStreamerName() => "WherePopulated";

        /// <summary>
        /// Supports both pull (iterate) and push (process) evaluation.
        /// </summary>
        public override int getImplementationMethod() => ITERATE_METHOD | PROCESS_METHOD;

        /// <summary>
        /// Any item may be dropped, so empty is added to the cardinality: exactly-one becomes
        /// zero-or-one.
        /// </summary>
        protected internal override int computeCardinality() => Cardinality.union(getBaseExpression().getCardinality(), StaticProperty.EMPTY);

        public override SequenceIterator iterate(XPathContext context) =>
            new ItemMappingIterator(getBaseExpression().iterate(context), ItemMapper.of(item => WherePopulatedOutputter.isDeemedEmpty(item) ? null : item));

        public override void process(Outputter output, XPathContext context)
        {
            // In push mode the filtering is done by wrapping the output rather than the items.
            getBaseExpression().process(new WherePopulatedOutputter(output), context);
        }

        public override Expression copy(RebindingMap rebindings)
        {
            WherePopulated copy = new WherePopulated(getBaseExpression().copy(rebindings));
            ExpressionTool.copyLocationInfo(this, copy);
            return copy;
        }
    }
}
