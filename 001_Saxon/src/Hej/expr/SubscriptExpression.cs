namespace Saxon.Hej.expr
{
    using System.Collections.Generic;
    using Saxon.Hej.om;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// E[N] where N is a number that does not depend on the focus: the item of E at position N, or
    /// nothing if N is not a whole number within the sequence.
    /// </summary>
    public class SubscriptExpression : Expression
    {
        public override string getStreamerName() => "SubscriptExpression";

        private readonly Operand @base;
        private readonly Operand subscript;

        public SubscriptExpression(Expression @base, Expression subscript)
        {
            this.@base = new Operand(this, @base, OperandRole.SAME_FOCUS_ACTION);
            this.subscript = new Operand(this, subscript, OperandRole.SINGLE_ATOMIC);
            ExpressionTool.copyLocationInfo(@base, this);
        }

        public override string getExpressionName() => "subscript";

        public override IEnumerable<Operand> operands() => operandList(@base, subscript);

        public Expression getBaseExpression() => @base.getChildExpression();

        public Expression getSubscriptExpression() => subscript.getChildExpression();

        public override ItemType getItemType() => getBaseExpression().getItemType();

        /// <summary>
        /// The result is the single item at the subscript position, or nothing at all.
        /// </summary>
        protected internal override int computeCardinality() => StaticProperty.ALLOWS_ZERO_OR_ONE;

        /// <summary>
        /// Every property that holds for the base sequence also holds for any one item taken from
        /// it.
        /// </summary>
        protected internal override int computeSpecialProperties() => getBaseExpression().getSpecialProperties();

        public override Item evaluateItem(XPathContext context)
        {
            NumericValue index = (NumericValue)getSubscriptExpression().evaluateItem(context);
            // An empty subscript becomes -1, so it takes the same path as any position below 1 and
            // yields no item.
            int pos = index == null ? -1 : index.asSubscript();
            if (pos < 1)
            {
                return null;
            }
            // The base is evaluated only after the subscript is known to be usable.
            SequenceIterator iter = getBaseExpression().iterate(context);
            Item item = null;
            // This reads up to pos items, so item ends as the pos-th one, or null if the sequence
            // is shorter. For example, pos 3 over (a, b) reads a, then b, then null, and returns
            // null.
            for (int i = 0; i < pos && (item = iter.next()) != null; i++)
            {
            }
            // The iterator is usually left before its end, so it is closed explicitly.
            iter.close();
            return item;
        }

        public override Expression copy(RebindingMap rebindings)
        {
            SubscriptExpression s = new SubscriptExpression(getBaseExpression().copy(rebindings), getSubscriptExpression().copy(rebindings));
            ExpressionTool.copyLocationInfo(this, s);
            return s;
        }

        public override bool Equals(object other) => other is SubscriptExpression s
            && getBaseExpression().isEqual(s.getBaseExpression()) && getSubscriptExpression().isEqual(s.getSubscriptExpression());

        /// <summary>
        /// The base hash is multiplied by 7 so that swapping the two operands usually changes the
        /// hash, which a plain XOR would not.
        /// </summary>
        protected internal override int computeHashCode() => getBaseExpression().GetHashCode() * 7 ^ getSubscriptExpression().GetHashCode();

        public override string toShortString() => getBaseExpression().toShortString() + "[" + getSubscriptExpression().toShortString() + "]";
    }
}
