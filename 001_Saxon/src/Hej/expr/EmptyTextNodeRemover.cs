namespace Saxon.Hej.expr
{
    using Saxon.Hej.om;

    /// <summary>Delivers the value of its operand without its zero-length text nodes.</summary>
    public sealed class EmptyTextNodeRemover : UnaryExpression
    {
        public EmptyTextNodeRemover(Expression p0) : base(p0)
        {
        }

        public override string getStreamerName() => "EmptyTextNodeRemover";

        protected override OperandRole getOperandRole() => OperandRole.SAME_FOCUS_ACTION;

        public override string getExpressionName() => "emptyTextNodeRemover";

        /// <summary>
        /// Removing items can leave the result empty, so zero is always allowed.
        /// </summary>
        protected internal override int computeCardinality() => getBaseExpression().getCardinality() | StaticProperty.ALLOWS_ZERO;

        /// <summary>
        /// Returning null drops the item. Only text nodes with a zero-length string value go; empty
        /// strings and other items pass.
        /// </summary>
        public override SequenceIterator iterate(XPathContext context) =>
            new ItemMappingIterator(getBaseExpression().iterate(context), ItemMapper.of(item =>
                AdjacentTextNodeMerger.isTextNode(item) && item.getUnicodeStringValue().isEmpty() ? null : item));

        public override Expression copy(RebindingMap rebindings)
        {
            EmptyTextNodeRemover r = new EmptyTextNodeRemover(getBaseExpression().copy(rebindings));
            ExpressionTool.copyLocationInfo(this, r);
            return r;
        }
    }
}
