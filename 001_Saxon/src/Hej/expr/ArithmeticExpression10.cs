namespace Saxon.Hej.expr
{
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.functions;
    using Saxon.Hej.om;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// An arithmetic expression in XPath 1.0 compatibility mode: of each atomized operand only the first value
    /// counts, an empty operand is NaN, and a boolean, string, untypedAtomic or number is taken as xs:double by fn:number.
    /// </summary>
    public sealed class ArithmeticExpression10 : ArithmeticExpression
    {
        public ArithmeticExpression10(Expression p0, OperatorSymbol op, Expression p1) : base(p0, op, p1)
        {
        }

        public override ItemType getItemType() => base.getItemType() == BuiltInAtomicType.ANY_ATOMIC ? BuiltInAtomicType.ANY_ATOMIC : BuiltInAtomicType.DOUBLE;

        protected override AtomicValue operandValue(Expression operand, XPathContext context)
        {
            SequenceIterator iter = operand.iterate(context);
            for (Item item; (item = iter.next()) != null;)
            {
                foreach (AtomicValue v in item.atomize())
                {
                    return v is BooleanValue || v is StringValue || v is NumericValue ? Number_1.toNumber(v, context.getConfiguration()) : v;
                }
            }
            return DoubleValue.NaN;
        }

        public override Expression copy(RebindingMap rebindings)
        {
            ArithmeticExpression10 a = new ArithmeticExpression10(getLhsExpression().copy(rebindings), @operator, getRhsExpression().copy(rebindings));
            ExpressionTool.copyLocationInfo(this, a);
            return a;
        }
    }
}
