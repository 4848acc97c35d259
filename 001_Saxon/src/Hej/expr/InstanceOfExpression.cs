namespace Saxon.Hej.expr
{
    using Saxon.Hej.om;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>"E instance of T": true if every item of E matches the item type of T and the number of items suits its cardinality.</summary>
    public sealed class InstanceOfExpression : UnaryExpression
    {
        public override string getStreamerName() => "InstanceOf";

        private readonly ItemType targetType;
        private readonly int targetCardinality;

        public InstanceOfExpression(Expression source, SequenceType target) : base(source)
        {
            targetType = target.getPrimaryType();
            targetCardinality = target.getCardinality();
        }

        protected override OperandRole getOperandRole() => OperandRole.INSPECT;

        public ItemType getRequiredItemType() => targetType;

        public int getRequiredCardinality() => targetCardinality;

        public override string getExpressionName() => "instance";

        public override void export(Saxon.Hej.trace.ExpressionPresenter @out) =>
            exportElement(@out, new (string, string)[] {("of", SequenceType.makeSequenceType(targetType, targetCardinality).toExportString())}, ("arg", getBaseExpression()));

        public override ItemType getItemType() => BuiltInAtomicType.BOOLEAN;

        protected internal override int computeCardinality() => StaticProperty.EXACTLY_ONE;

        protected internal override int computeSpecialProperties() => 0;

        public override int getImplementationMethod() => EVALUATE_METHOD;

        public override Item evaluateItem(XPathContext context) => BooleanValue.get(effectiveBooleanValue(context));

        public override bool effectiveBooleanValue(XPathContext context)
        {
            SequenceIterator iter = getBaseExpression().iterate(context);
            int count = 0;
            Item item;
            while ((item = iter.next()) != null)
            {
                count++;
                // Fails at the first item that does not match, at any item at all when the
                // cardinality admits none, or at the second item when it admits at most one. Later
                // items are never read.
                if (!targetType.matches(item) || (targetCardinality & StaticProperty.ALLOWS_ONE) == 0 || count == 2 && !Cardinality.allowsMany(targetCardinality))
                {
                    // Closes the operand's iterator before the early return, since it will not be
                    // read to the end.
                    iter.close();
                    return false;
                }
            }
            // An empty operand passes only if the cardinality allows zero. For example, "()
            // instance of xs:integer" is false and "() instance of xs:integer?" is true.
            return count != 0 || Cardinality.allowsZero(targetCardinality);
        }

        public override Expression copy(RebindingMap rebindings)
        {
            InstanceOfExpression i = new InstanceOfExpression(getBaseExpression().copy(rebindings), SequenceType.makeSequenceType(targetType, targetCardinality));
            ExpressionTool.copyLocationInfo(this, i);
            return i;
        }

        public override bool Equals(object other) => base.Equals(other) && ((InstanceOfExpression)other).targetType.Equals(targetType)
            && ((InstanceOfExpression)other).targetCardinality == targetCardinality;

        protected internal override int computeHashCode() => base.computeHashCode() ^ targetType.GetHashCode() ^ targetCardinality;
    }
}
