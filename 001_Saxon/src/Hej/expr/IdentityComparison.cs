namespace Saxon.Hej.expr
{
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.expr.sort;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// A node comparison: "is" (the same node), "&lt;&lt;" (precedes) or "&gt;&gt;" (follows) in
    /// document order. An empty operand gives the empty sequence, except under generate-id
    /// emulation, where two empty operands compare equal and one empty operand unequal.
    /// </summary>
    public sealed class IdentityComparison : BinaryExpression
    {
        private bool generateIdEmulation;

        public IdentityComparison(Expression p0, OperatorSymbol op, Expression p1) : base(p0, op, p1)
        {
        }

        protected override OperandRole getOperandRole(int arg) => OperandRole.INSPECT;

        /// <summary>Make the comparison behave as generate-id($a) eq generate-id($b).</summary>
        public void setGenerateIdEmulation(bool flag)
        {
            generateIdEmulation = flag;
        }

        public override string getExpressionName() => "nodeComparison";

        public override ItemType getItemType() => BuiltInAtomicType.BOOLEAN;

        protected internal override int computeCardinality()
        {
            // The result is exactly one item under emulation, or when neither operand can be
            // empty; otherwise it may be empty.
            return generateIdEmulation || !Cardinality.allowsZero(getLhsExpression().getCardinality()) && !Cardinality.allowsZero(getRhsExpression().getCardinality())
                ? StaticProperty.EXACTLY_ONE : StaticProperty.ALLOWS_ZERO_OR_ONE;
        }

        public override int getImplementationMethod() => EVALUATE_METHOD;

        public override Item evaluateItem(XPathContext context)
        {
            NodeInfo n0 = node(getLhsExpression(), context);
            NodeInfo n1 = node(getRhsExpression(), context);
            if (n0 == null || n1 == null)
            {
                // Under emulation, two empty operands give true and one empty operand gives false.
                return generateIdEmulation ? BooleanValue.get(n0 == null && n1 == null) : null;
            }
            switch (@operator)
            {
                // Tests node identity, not equal values.
                case OperatorSymbol.IS: return BooleanValue.get(n0.isSameNodeInfo(n1));
                case OperatorSymbol.PRECEDES: return BooleanValue.get(GlobalOrderComparer.getInstance().compare(n0, n1) < 0);
                // Any operator other than IS and PRECEDES is treated as "follows".
                default: return BooleanValue.get(GlobalOrderComparer.getInstance().compare(n0, n1) > 0);
            }
        }

        public override bool effectiveBooleanValue(XPathContext context)
        {
            Item b = evaluateItem(context);
            // An empty result counts as false.
            return b != null && ((BooleanValue)b).getBooleanValue();
        }

        private NodeInfo node(Expression operand, XPathContext context)
        {
            SequenceIterator iter = operand.iterate(context);
            Item item = iter.next();
            // An empty operand returns null. A non-node, or a second item, raises XPTY0004; the
            // second item is read only when a first exists.
            if (item != null && !(item is NodeInfo) || item != null && iter.next() != null)
            {
                throw new XPathException("An operand of a node comparison must be a single node", "XPTY0004", getLocation()).asTypeError();
            }
            return (NodeInfo)item;
        }

        public override Expression copy(RebindingMap rebindings)
        {
            IdentityComparison c = new IdentityComparison(getLhsExpression().copy(rebindings), @operator, getRhsExpression().copy(rebindings));
            // The emulation flag is not a constructor argument, so it is copied separately.
            c.generateIdEmulation = generateIdEmulation;
            ExpressionTool.copyLocationInfo(this, c);
            return c;
        }
    }
}
