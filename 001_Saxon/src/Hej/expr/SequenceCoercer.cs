namespace Saxon.Hej.expr
{
    using Saxon.Ejava.util.function;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.om;
    using Saxon.Hej.type;
    using Saxon.Hej.type.coercion;
    using Saxon.Hej.value;

    /// <summary>
    /// Applies the coercion rules to the items of its operand at run time, each by the plan, one item at a
    /// time; the cardinality is checked by a CardinalityChecker around it.
    /// </summary>
    public sealed class SequenceCoercer : UnaryExpression
    {
        private readonly SequenceType requiredType;
        private readonly CoercionPlan plan;
        private readonly Supplier<RoleDiagnostic> role;

        public SequenceCoercer(Expression sequence, SequenceType requiredType, CoercionPlan plan, Supplier<RoleDiagnostic> role) : base(sequence)
        {
            this.requiredType = requiredType;
            this.plan = plan;
            this.role = role;
        }

        public CoercionPlan getCoercionPlan() => plan;

        public Supplier<RoleDiagnostic> getRoleSupplier() => role;

        public SequenceType getRequiredType() => requiredType;

        /// <summary>An atomizing plan absorbs the nodes of its operand; any other passes its items on.</summary>
        protected override OperandRole getOperandRole() => new OperandRole(0, plan is AtomicCoercionPlan ? OperandUsage.ABSORPTION : OperandUsage.TRANSMISSION);

        public override string getExpressionName() => "coerce";

        public override void export(Saxon.Hej.trace.ExpressionPresenter @out) =>
            exportElement(@out, new (string, string)[] {("as", requiredType.toExportString())}, (null, getBaseExpression()));

        public override string getStreamerName() => "Coercer";

        public override ItemType getItemType() => requiredType.getPrimaryType();

        /// <summary>Atomizing a node may give several values, or none; otherwise each item gives one.</summary>
        protected internal override int computeCardinality() =>
            plan is AtomicCoercionPlan && !getBaseExpression().getItemType().isPlainType() ? StaticProperty.ALLOWS_ZERO_OR_MORE : getBaseExpression().getCardinality();

        protected internal override int computeSpecialProperties() => 0;

        public override int getImplementationMethod() => ITERATE_METHOD;

        public override SequenceIterator iterate(XPathContext context)
        {
            CoercionRequest request = new CoercionRequest(requiredType, context.getConfiguration(), role, getLocation());
            ItemType required = requiredType.getPrimaryType();
            return new MappingIterator(getBaseExpression().iterate(context), new SequenceMapper.Lambda(item => plan.coerceItem(item, required, request).iterate()));
        }

        public override Expression copy(RebindingMap rebindings)
        {
            SequenceCoercer c = new SequenceCoercer(getBaseExpression().copy(rebindings), requiredType, plan, role);
            ExpressionTool.copyLocationInfo(this, c);
            return c;
        }
    }
}
