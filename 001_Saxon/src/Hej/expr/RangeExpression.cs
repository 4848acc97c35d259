namespace Saxon.Hej.expr
{
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.tree.iter;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>"M to N": the integers from M to N ascending; empty if either operand is empty or N &lt; M.</summary>
    public sealed class RangeExpression : BinaryExpression
    {
        public RangeExpression(Expression start, Expression end) : base(start, OperatorSymbol.TO, end)
        {
        }

        public override string getExpressionName() => "range";

        public override ItemType getItemType() => BuiltInAtomicType.INTEGER;

        protected internal override int computeCardinality() => StaticProperty.ALLOWS_ZERO_OR_MORE;

        public override int getImplementationMethod() => ITERATE_METHOD;

        public override SequenceIterator iterate(XPathContext context)
        {
            IntegerValue start = bound(getLhsExpression(), context);
            // The end operand is not evaluated when the start is empty.
            IntegerValue end = start == null ? null : bound(getRhsExpression(), context);
            // The result is empty when either bound is empty or the end is below the start. So "5
            // to 3" is empty and "3 to 3" gives the single integer 3.
            if (end == null || end.compareTo(start) < 0)
            {
                return EmptyIterator.INSTANCE;
            }
            // This runs only after the empty test, so a start beyond xs:long with an end of 1
            // still gives empty rather than XPDY0130.
            if (!(start is Int64Value && end is Int64Value))
            {
                throw new XPathException("An integer range must lie within the range of xs:long", "XPDY0130", getLocation());
            }
            // The range steps up by one.
            return new IntegerRange(start.longValue(), 1, end.longValue()).iterate();
        }

        private IntegerValue bound(Expression operand, XPathContext context)
        {
            AtomicValue v = Atomizer.atomizeSingle(operand, this, "the 'to' operator", context);
            if (v != null && v.isUntypedAtomic())
            {
                // An untyped bound is converted to xs:integer, so untyped "4" gives 4.
                v = Converter.convert(v, BuiltInAtomicType.INTEGER, context.getConfiguration().getConversionRules());
            }
            // Any other type is rejected, including xs:double 2.0.
            if (v != null && !(v is IntegerValue))
            {
                throw new XPathException("An operand of the 'to' operator must be an integer; supplied value is " + v.getItemType().getDisplayName(),
                    "XPTY0004", getLocation()).asTypeError();
            }
            return (IntegerValue)v;
        }

        public override Expression copy(RebindingMap rebindings)
        {
            RangeExpression r = new RangeExpression(getLhsExpression().copy(rebindings), getRhsExpression().copy(rebindings));
            ExpressionTool.copyLocationInfo(this, r);
            return r;
        }
    }
}
