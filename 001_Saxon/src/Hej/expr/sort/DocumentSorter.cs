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

        /// <summary>After optimizing the operand, a sort of a path may be dropped or made conditional by the optimizer.</summary>
        public override Expression optimize(parser.ExpressionVisitor visitor, parser.ContextItemStaticInfo contextInfo)
        {
            optimizeChildren(visitor, contextInfo);
            return getBaseExpression() is SlashExpression path ? visitor.obtainOptimizer().makeConditionalDocumentSorter(this, path) : this;
        }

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
