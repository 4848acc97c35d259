namespace Saxon.Hej.expr
{
    using System.Collections.Generic;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.expr.sort;
    using Saxon.Hej.om;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// A general comparison in XPath 1.0 compatibility mode: a single boolean operand makes the
    /// other operand compare by its effective boolean value, and an ordering comparison, or a pair of
    /// values where one is a number, compares two xs:double values (a value that is not a number gives NaN).
    /// </summary>
    public sealed class GeneralComparison10 : GeneralComparison
    {
        public GeneralComparison10(Expression p0, OperatorSymbol op, Expression p1) : base(p0, op, p1)
        {
        }

        public override bool effectiveBooleanValue(XPathContext context)
        {
            // With no prepared comparer, a generic one without a collator is used.
            AtomicComparer c = comparer?.provideContext(context) ?? new GenericAtomicComparer(null, ValueComparison.LANGUAGE_VERSION, context);
            // Both operands are fully evaluated, since the boolean rule below needs each one's
            // length and first item.
            GroundedValue v0 = ExpressionTool.eagerEvaluate(getLhsExpression(), context);
            GroundedValue v1 = ExpressionTool.eagerEvaluate(getRhsExpression(), context);
            // If either side is a single boolean, both sides compare by effective boolean value.
            // Example: "" = false compares false with false and gives true.
            if (v0.getLength() == 1 && v0.head() is BooleanValue || v1.getLength() == 1 && v1.head() is BooleanValue)
            {
                return ValueComparison.compare(BooleanValue.get(v0.effectiveBooleanValue()), singletonOperator, BooleanValue.get(v1.effectiveBooleanValue()), c, false);
            }
            // The right side is atomized once and reused for every left value.
            List<AtomicValue> rhs = atomize(v1);
            foreach (AtomicValue a in atomize(v0))
            {
                foreach (AtomicValue b in rhs)
                {
                    // Ordering operators always compare as numbers. Example: "abc" < "abd"
                    // compares NaN with NaN and gives false.
                    bool numeric = a is NumericValue || b is NumericValue || singletonOperator != OperatorSymbol.FEQ && singletonOperator != OperatorSymbol.FNE;
                    if (numeric ? ValueComparison.compare(number(a), singletonOperator, number(b), c, false)
                        : compare(a, singletonOperator, b, c, runtimeCheckNeeded, context, getRetainedStaticContext()))
                    {
                        // The comparison is true as soon as one pair matches, so an empty operand
                        // gives false.
                        return true;
                    }
                }
            }
            return false;
        }

        private static List<AtomicValue> atomize(GroundedValue value)
        {
            List<AtomicValue> list = new List<AtomicValue>();
            SequenceIterator iter = value.iterate();
            Item item;
            while ((item = iter.next()) != null)
            {
                foreach (AtomicValue a in item.atomize())
                {
                    list.Add(a);
                }
            }
            return list;
        }

        private static DoubleValue number(AtomicValue v)
        {
            if (v is NumericValue n)
            {
                return new DoubleValue(n.getDoubleValue());
            }
            ConversionResult r = StringToDouble.getInstance().convertString(v.getUnicodeStringValue());
            // A string that does not parse as a double becomes NaN, so "abc" = 1 is false.
            return r is DoubleValue d ? d : DoubleValue.NaN;
        }

        public override elab.Elaborator getElaborator() => new elab.FallbackElaborator();

        protected internal override GeneralComparison getInverseComparison()
        {
            GeneralComparison10 gc = new GeneralComparison10(getRhsExpression(), OperatorInfo.inverse(@operator), getLhsExpression());
            gc.setRetainedStaticContext(getRetainedStaticContext());
            return gc;
        }

        public override Expression copy(RebindingMap rebindings)
        {
            GeneralComparison10 c = new GeneralComparison10(getLhsExpression().copy(rebindings), @operator, getRhsExpression().copy(rebindings));
            ExpressionTool.copyLocationInfo(this, c);
            c.setRetainedStaticContext(getRetainedStaticContext());
            c.comparer = comparer;
            return c;
        }
    }
}
