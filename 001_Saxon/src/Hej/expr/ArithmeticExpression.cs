namespace Saxon.Hej.expr
{
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// An arithmetic expression (+ - * div idiv mod). Each operand is atomized to at most one
    /// value; an empty operand gives an empty result; untypedAtomic operands are taken as xs:double.
    /// </summary>
    public class ArithmeticExpression : BinaryExpression
    {
        private Calculator calculator;

        public ArithmeticExpression(Expression p0, OperatorSymbol op, Expression p1) : base(p0, op, p1)
        {
        }

        /// <summary>Fix the calculator, when the operand types are known to suit it.</summary>
        public void setCalculator(Calculator calculator)
        {
            this.calculator = calculator;
        }

        public override string getExpressionName() => "arithmetic";

        public override ItemType getItemType()
        {
            // A rank of -1 means an operand may be a date, duration or other non-number, so no
            // numeric type can be promised.
            int a = numericRank(getLhsExpression().getItemType()), b = numericRank(getRhsExpression().getItemType());
            if (a < 0 || b < 0)
            {
                return BuiltInAtomicType.ANY_ATOMIC;
            }
            // idiv always yields an integer, whatever the numeric types of its operands.
            if (@operator == OperatorSymbol.IDIV)
            {
                return BuiltInAtomicType.INTEGER;
            }
            // The result takes the higher-ranked operand type: integer + double is rank 3, double.
            int r = global::System.Math.Max(a, b);
            // Integer div integer is computed in decimal (7 div 2 = 3.5), so rank 0 is raised to
            // decimal for div only.
            if (r == 0 && @operator == OperatorSymbol.DIV)
            {
                r = 1;
            }
            return new[] { BuiltInAtomicType.INTEGER, BuiltInAtomicType.DECIMAL, BuiltInAtomicType.FLOAT, BuiltInAtomicType.DOUBLE }[r];
        }

        /// <summary>0 for integer, 1 decimal, 2 float, 3 double (or untypedAtomic); -1 if not known to be numeric.</summary>
        private static int numericRank(ItemType type)
        {
            ItemType p = type.getAtomizedItemType().getPrimitiveItemType();
            if (p.Equals(BuiltInAtomicType.INTEGER)) return 0;
            if (p.Equals(BuiltInAtomicType.DECIMAL)) return 1;
            if (p.Equals(BuiltInAtomicType.FLOAT)) return 2;
            if (p.Equals(BuiltInAtomicType.DOUBLE) || p.Equals(BuiltInAtomicType.UNTYPED_ATOMIC)) return 3;
            return -1;
        }

        protected internal override int computeCardinality()
        {
            // An empty operand gives an empty result, so the result is optional if either operand
            // is.
            return Cardinality.allowsZero(getLhsExpression().getCardinality()) || Cardinality.allowsZero(getRhsExpression().getCardinality())
                ? StaticProperty.ALLOWS_ZERO_OR_ONE : StaticProperty.EXACTLY_ONE;
        }

        public override int getImplementationMethod() => EVALUATE_METHOD;

        public override Item evaluateItem(XPathContext context)
        {
            AtomicValue a = operandValue(getLhsExpression(), context);
            if (a == null)
            {
                return null;
            }
            // The right operand is evaluated only when the left is non-empty.
            AtomicValue b = operandValue(getRhsExpression(), context);
            if (b == null)
            {
                return null;
            }
            try
            {
                // Without a fixed calculator, the operator is applied by the dynamic types of the
                // two values.
                return calculator != null ? calculator.compute(a, b, context) : Calculator.compute(a, Calculator.getTokenOperator(@operator), b, context);
            }
            catch (XPathException e)
            {
                throw e.maybeWithLocation(getLocation());
            }
        }

        protected virtual AtomicValue operandValue(Expression operand, XPathContext context)
        {
            AtomicValue v = Atomizer.atomizeSingle(operand, this, "an arithmetic expression", context);
            // untypedAtomic is taken as xs:double here, matching rank 3 in numericRank.
            return v != null && v.isUntypedAtomic() ? Converter.convert(v, BuiltInAtomicType.DOUBLE, context.getConfiguration().getConversionRules()) : v;
        }

        public override Expression copy(RebindingMap rebindings)
        {
            ArithmeticExpression a = new ArithmeticExpression(getLhsExpression().copy(rebindings), @operator, getRhsExpression().copy(rebindings));
            // The copy shares the same calculator.
            a.calculator = calculator;
            ExpressionTool.copyLocationInfo(this, a);
            return a;
        }
    }
}
