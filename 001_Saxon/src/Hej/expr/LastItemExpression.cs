namespace Saxon.Hej.expr
{
    using Saxon.Hej.om;

    /// <summary>The last item of its base sequence, E[last()].</summary>
    public class LastItemExpression : UnaryExpression
    {
        public LastItemExpression(Expression @base) : base(@base)
        {
        }

        protected override OperandRole getOperandRole() => OperandRole.SAME_FOCUS_ACTION;

        public override string getExpressionName() => "lastOf";

        /// <summary>
        /// Clearing ALLOWS_MANY keeps ALLOWS_ZERO, because an empty base gives empty. So "one or
        /// more" becomes exactly one, and "zero or more" becomes zero or one.
        /// </summary>
        protected internal override int computeCardinality() => getBaseExpression().getCardinality() & ~StaticProperty.ALLOWS_MANY;

        /// <summary>The last item an iterator delivers, or null if it delivers none.</summary>
        public static Item getLast(SequenceIterator iter)
        {
            // Reads the whole sequence; there is no shortcut to the end.
            Item last = null;
            Item item;
            while ((item = iter.next()) != null)
            {
                last = item;
            }
            return last;
        }

        public override Item evaluateItem(XPathContext context) => getLast(getBaseExpression().iterate(context));

        public override Expression copy(RebindingMap rebindings)
        {
            LastItemExpression l = new LastItemExpression(getBaseExpression().copy(rebindings));
            ExpressionTool.copyLocationInfo(this, l);
            return l;
        }

        public override string toShortString() => getBaseExpression().toShortString() + "[last()]";
    }
}
