namespace Saxon.Hej.expr.sort
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.type;

    /// <summary>
    /// A document sorter applied only when a condition holds (typically that there are two or more
    /// nodes); otherwise the unsorted base value is delivered as it is.
    /// </summary>
    public class ConditionalSorter : Expression
    {
        private readonly Operand condition;
        private readonly Operand sorter;

        public ConditionalSorter(Expression condition, DocumentSorter sorter)
        {
            // The condition is only read for its effective boolean value.
            this.condition = new Operand(this, condition, OperandRole.INSPECT);
            this.sorter = new Operand(this, sorter, OperandRole.SAME_FOCUS_ACTION);
            // Errors are reported at the sorter's location.
            ExpressionTool.copyLocationInfo(sorter, this);
        }

        public override string getExpressionName() => "conditionalSort";

        public override IEnumerable<Operand> operands() => operandList(condition, sorter);

        private Expression getCondition() => condition.getChildExpression();

        private DocumentSorter getDocumentSorter() => (DocumentSorter)sorter.getChildExpression();

        /// <summary>
        /// Item type, cardinality and properties come from the sorter, even in the case where
        /// iterate() skips the sort.
        /// </summary>
        public override ItemType getItemType() => getDocumentSorter().getItemType();

        protected internal override int computeCardinality() => getDocumentSorter().getCardinality();

        protected internal override int computeSpecialProperties() => getDocumentSorter().getSpecialProperties();

        /// <summary>
        /// The condition is evaluated on every call. When it is false, the sort is bypassed and the
        /// base expression's own order is delivered.
        /// </summary>
        public override SequenceIterator iterate(XPathContext context) => getCondition().effectiveBooleanValue(context)
            ? getDocumentSorter().iterate(context) : getDocumentSorter().getBaseExpression().iterate(context);

        public override Expression copy(RebindingMap rebindings)
        {
            // Both children are copied with the same rebindings, so the copy shares no subtree
            // with this expression.
            ConditionalSorter cs = new ConditionalSorter(getCondition().copy(rebindings), (DocumentSorter)getDocumentSorter().copy(rebindings));
            ExpressionTool.copyLocationInfo(this, cs);
            return cs;
        }
    }
}
