namespace Saxon.Hej.expr
{
    using Saxon.Ejava.util.function;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;

    /// <summary>Passes on the value of its operand, raising a type error at run time for any item not of the required item type.</summary>
    public sealed class ItemChecker : UnaryExpression
    {
        public override string getStreamerName() => "ItemChecker";

        private readonly ItemType requiredItemType;
        /// <summary>
        /// This is a supplier so that the diagnostic is built only when a check fails;
        /// getRoleLocator builds a new one on each call.
        /// </summary>
        private readonly Supplier<RoleDiagnostic> role;

        public ItemChecker(Expression sequence, ItemType itemType, Supplier<RoleDiagnostic> role) : base(sequence)
        {
            requiredItemType = itemType;
            this.role = role;
        }

        public ItemType getRequiredType() => requiredItemType;

        public RoleDiagnostic getRoleLocator() => role();

        protected override OperandRole getOperandRole() => OperandRole.SAME_FOCUS_ACTION;

        public override string getExpressionName() => "treatAs";

        public override void export(Saxon.Hej.trace.ExpressionPresenter @out) =>
            exportElement(@out, new (string, string)[] {("as", requiredItemType.toExportString())}, (null, getBaseExpression()));

        public override ItemType getItemType() => requiredItemType;

        public override int getImplementationMethod() => EVALUATE_METHOD | ITERATE_METHOD;

        public override SequenceIterator iterate(XPathContext context)
        {
            // Items are checked as they are delivered. A bad item raises its error only when it is
            // reached, after the items before it have already been passed on.
            return new ItemMappingIterator(getBaseExpression().iterate(context), ItemMapper.of(item => check(item, context)));
        }

        public override Item evaluateItem(XPathContext context)
        {
            Item item = getBaseExpression().evaluateItem(context);
            // An empty operand gives null and is not checked; this expression tests item type
            // only, not cardinality.
            return item == null ? null : check(item, context);
        }

        private Item check(Item item, XPathContext context)
        {
            if (!requiredItemType.matches(item))
            {
                // The error code comes from the role diagnostic, not from a fixed value.
                RoleDiagnostic r = role();
                XPathException err = new XPathException(r.composeErrorMessage(requiredItemType, item, context.getConfiguration().getTypeHierarchy()), r.getErrorCode(), getLocation());
                err.setIsTypeError(true);
                err.setXPathContext(context);
                throw err;
            }
            return item;
        }

        public override Expression copy(RebindingMap rebindings)
        {
            // The copy shares the same role supplier.
            ItemChecker c = new ItemChecker(getBaseExpression().copy(rebindings), requiredItemType, role);
            ExpressionTool.copyLocationInfo(this, c);
            return c;
        }

        public override bool Equals(object other) => base.Equals(other) && ((ItemChecker)other).requiredItemType.Equals(requiredItemType);

        protected internal override int computeHashCode() => base.computeHashCode() ^ requiredItemType.GetHashCode();
    }
}
