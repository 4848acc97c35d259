namespace Saxon.Hej.expr.sort
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;

    /// <summary>Delivers the nodes selected by its base expression in document order, without duplicates.</summary>
    public class DocumentSorter : UnaryExpression
    {
        public DocumentSorter(Expression @base) : base(@base)
        {
        }

        protected override OperandRole getOperandRole() => OperandRole.SAME_FOCUS_ACTION;

        public override string getExpressionName() => "docOrder";

        protected internal override int computeSpecialProperties() => getBaseExpression().getSpecialProperties() | StaticProperty.ORDERED_NODESET;

        public override SequenceIterator iterate(XPathContext context) =>
            new DocumentOrderIterator(getBaseExpression().iterate(context), GlobalOrderComparer.getInstance());

        public override bool effectiveBooleanValue(XPathContext context) => getBaseExpression().effectiveBooleanValue(context);

        public override Expression copy(RebindingMap rebindings)
        {
            DocumentSorter ds = new DocumentSorter(getBaseExpression().copy(rebindings));
            ExpressionTool.copyLocationInfo(this, ds);
            return ds;
        }
    }
}
