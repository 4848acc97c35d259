namespace Saxon.Hej.expr
{
    using System;
    using System.Numerics;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.value;
    using Singulink.Numerics;

    /// <summary>
    /// Performs one arithmetic operator (+ - * div idiv mod) on two atomic values: numbers, with
    /// promotion integer → decimal → float → double, and the date/time and duration combinations
    /// the language allows. Any other pair of types is a type error (XPTY0004).
    /// </summary>
    public sealed class Calculator
    {
        /// <summary>
        /// These values index INTEGER_INTEGER and symbol(), so their order must stay 0 to 5 as
        /// listed.
        /// </summary>
        public const int PLUS = 0, MINUS = 1, TIMES = 2, DIV = 3, IDIV = 4, MOD = 5;

        /// <summary>The calculators for two integer operands, indexed by operator (PLUS..MOD).</summary>
        public static readonly Calculator[] INTEGER_INTEGER =
            { new Calculator(PLUS), new Calculator(MINUS), new Calculator(TIMES), new Calculator(DIV), new Calculator(IDIV), new Calculator(MOD) };

        private readonly int @operator;

        private Calculator(int op)
        {
            @operator = op;
        }

        /// <summary>The operator code (PLUS..MOD) of an arithmetic operator symbol.</summary>
        public static int getTokenOperator(parser.OperatorSymbol op)
        {
            switch (op)
            {
                case parser.OperatorSymbol.PLUS: return PLUS;
                case parser.OperatorSymbol.MINUS: return MINUS;
                case parser.OperatorSymbol.MULT: return TIMES;
                case parser.OperatorSymbol.DIV: return DIV;
                case parser.OperatorSymbol.IDIV: return IDIV;
                case parser.OperatorSymbol.MOD: return MOD;
                default: throw new ArgumentException("Not an arithmetic operator: " + op);
            }
        }

        public AtomicValue compute(AtomicValue a, AtomicValue b, XPathContext context) => compute(a, @operator, b, context);

        /// <summary>Applies operator op (PLUS..MOD) to two atomic values.</summary>
        public static AtomicValue compute(AtomicValue a, int op, AtomicValue b, XPathContext context)
        {
            if (a is NumericValue na && b is NumericValue nb)
            {
                return computeNumeric(na, op, nb);
            }
            // Only date, dateTime and time are handled here; other calendar values fall through to
            // the type error.
            if (a is CalendarValue ca && (a is DateTimeValue || a is DateValue || a is TimeValue))
            {
                if (op == MINUS && b is CalendarValue cb)
                {
                    return ca.subtract(cb, context);
                }
                // time combines only with xs:dayTimeDuration, while xs:yearMonthDuration is
                // allowed for date and dateTime.
                if ((op == PLUS || op == MINUS) && (b is DayTimeDurationValue || b is YearMonthDurationValue && !(a is TimeValue)))
                {
                    // Subtraction adds the negated duration, so date - P1D is date + -P1D.
                    return ca.add(op == PLUS ? (DurationValue)b : negate((DurationValue)b));
                }
            }
            else if (a is DayTimeDurationValue da)
            {
                if (b is DayTimeDurationValue db)
                {
                    switch (op)
                    {
                        case PLUS: return da.add(db);
                        case MINUS: return da.subtract(db);
                        // Duration divided by duration is a decimal ratio.
                        case DIV: return new BigDecimalValue(da.divide(db));
                    }
                }
                else if (b is NumericValue n)
                {
                    // Duration times or divided by a number goes through the number's double
                    // value.
                    if (op == TIMES) return da.multiply(n.getDoubleValue());
                    if (op == DIV) return da.divide(n.getDoubleValue());
                }
                else if (op == PLUS && b is CalendarValue && (b is DateTimeValue || b is DateValue || b is TimeValue))
                {
                    // Duration + date/time is handled as date/time + duration.
                    return ((CalendarValue)b).add(da);
                }
            }
            else if (a is YearMonthDurationValue ya)
            {
                if (b is YearMonthDurationValue yb)
                {
                    switch (op)
                    {
                        case PLUS: return ya.add(yb);
                        case MINUS: return ya.subtract(yb);
                        case DIV: return new BigDecimalValue(ya.divide(yb));
                    }
                }
                else if (b is NumericValue n)
                {
                    if (op == TIMES) return ya.multiply(n.getDoubleValue());
                    if (op == DIV) return ya.divide(n.getDoubleValue());
                }
                else if (op == PLUS && (b is DateTimeValue || b is DateValue))
                {
                    return ((CalendarValue)b).add(ya);
                }
            }
            else if (a is NumericValue n && op == TIMES && (b is DayTimeDurationValue || b is YearMonthDurationValue))
            {
                // Number × duration is swapped to duration × number. The recursion ends because
                // the first argument is now a duration.
                return compute(b, TIMES, a, context);
            }
            // This is reached for every unsupported pair, including a supported type pair with an
            // unsupported operator, such as duration idiv duration.
            throw new XPathException("Arithmetic operator " + symbol(op) + " is not defined for arguments of types (" +
                a.getItemType().getDisplayName() + ", " + b.getItemType().getDisplayName() + ")", "XPTY0004").asTypeError();
        }

        private static DurationValue negate(DurationValue d) =>
            d is DayTimeDurationValue dt ? (DurationValue)dt.negate() : ((YearMonthDurationValue)d).negate();

        private static string symbol(int op) => new[] { "+", "-", "*", "div", "idiv", "mod" }[op];

        /// <summary>Numeric arithmetic after promotion of both operands to their common type.</summary>
        public static NumericValue computeNumeric(NumericValue a, int op, NumericValue b)
        {
            // Double outranks float, and float outranks decimal and integer.
            if (a is DoubleValue || b is DoubleValue)
            {
                return computeDouble(a.getDoubleValue(), op, b.getDoubleValue(), d => new DoubleValue(d));
            }
            if (a is FloatValue || b is FloatValue)
            {
                // Float arithmetic is done in double and narrowed back to float.
                return computeDouble(a.getFloatValue(), op, b.getFloatValue(), d => new FloatValue((float)d));
            }
            // Integer div is excluded and falls through to decimal, so 7 div 2 = 3.5.
            if (a is IntegerValue ia && b is IntegerValue ib && op != DIV)
            {
                BigInteger x = ia.asBigInteger(), y = ib.asBigInteger();
                switch (op)
                {
                    case PLUS: return IntegerValue.makeIntegerValue(x + y);
                    case MINUS: return IntegerValue.makeIntegerValue(x - y);
                    case TIMES: return IntegerValue.makeIntegerValue(x * y);
                    default:
                        if (y.IsZero)
                        {
                            throw new XPathException("Integer division by zero", "FOAR0001");
                        }
                        // Both results truncate toward zero and the remainder takes the dividend's
                        // sign: -7 idiv 2 = -3 and -7 mod 2 = -1.
                        return IntegerValue.makeIntegerValue(op == IDIV ? BigInteger.Divide(x, y) : BigInteger.Remainder(x, y));
                }
            }
            BigDecimal p = a.getDecimalValue(), q = b.getDecimalValue();
            switch (op)
            {
                case PLUS: return new BigDecimalValue(p + q);
                case MINUS: return new BigDecimalValue(p - q);
                case TIMES: return new BigDecimalValue(p * q);
            }
            // Only div, idiv and mod reach here, since plus, minus and times returned above.
            if (q.IsZero)
            {
                throw new XPathException("Decimal division by zero", "FOAR0001");
            }
            switch (op)
            {
                case DIV:
                    return new BigDecimalValue(p / q);
                case IDIV:
                    // The quotient is truncated to an integer: 7.5 idiv 2 = 3.
                    return IntegerValue.makeIntegerValue((BigInteger)BigDecimal.Divide(p, q, 0, RoundingMode.ToZero));
                default:
                    // mod is p - q × trunc(p / q): 7.5 mod 2 = 7.5 - 2 × 3 = 1.5, and -7.5 mod 2 =
                    // -1.5.
                    return new BigDecimalValue(p - q * BigDecimal.Divide(p, q, 0, RoundingMode.ToZero));
            }
        }

        private static NumericValue computeDouble(double x, int op, double y, Func<double, NumericValue> make)
        {
            switch (op)
            {
                case PLUS: return make(x + y);
                case MINUS: return make(x - y);
                case TIMES: return make(x * y);
                // Floating-point division by zero is not an error; it gives infinity or NaN.
                case DIV: return make(x / y);
                // The result takes the dividend's sign: -7.5 mod 2 = -1.5.
                case MOD: return make(x % y);
                default:
                    // idiv by zero is an error even for float and double operands.
                    if (y == 0)
                    {
                        throw new XPathException("Integer division by zero", "FOAR0001");
                    }
                    // An infinite divisor is allowed, so 5 idiv INF gives 0.
                    if (double.IsNaN(x) || double.IsNaN(y) || double.IsInfinity(x))
                    {
                        throw new XPathException("Cannot perform idiv on NaN or infinity", "FOAR0002");
                    }
                    // The quotient is truncated toward zero: -7.5 idiv 2 is -3.75, giving -3.
                    return IntegerValue.makeIntegerValue(new BigInteger(Math.Truncate(x / y)));
            }
        }
    }
}
