using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Xunit;

namespace Saxon.Tests.Expr
{
    public class ArithmeticExpressionTest
    {
        /// <summary>
        /// One dynamic context is shared by all evaluations in this class.
        /// </summary>
        private static readonly XPathContext Context = new Controller(new Configuration()).newXPathContext();

        private static Item Eval(AtomicValue a, OperatorSymbol op, AtomicValue b) =>
            new ArithmeticExpression(Literal.makeLiteral(a), op, Literal.makeLiteral(b)).evaluateItem(Context);

        /// <summary>
        /// ThrowsAny accepts subclasses of XPathException too.
        /// </summary>
        private static string Code(System.Action a) => Assert.ThrowsAny<XPathException>(a).getErrorCodeQName().getLocalPart();

        [Fact]
        public void NumericOperandsArePromotedToTheirCommonType()
        {
            // Integer plus decimal promotes to decimal: 2 + 0.5 = 2.5.
            Item sum = Eval(new Int64Value(2), OperatorSymbol.PLUS, new BigDecimalValue(0.5m));
            Assert.IsType<BigDecimalValue>(sum);
            Assert.Equal("2.5", sum.getStringValue());
            // Float with double gives double; integer with float gives float.
            Assert.IsType<DoubleValue>(Eval(new FloatValue(1), OperatorSymbol.MULT, new DoubleValue(2)));
            Assert.IsType<FloatValue>(Eval(new Int64Value(1), OperatorSymbol.MINUS, new FloatValue(2)));
            // Integer div integer is decimal, not integer: 1 div 4 = 0.25.
            Item quotient = Eval(new Int64Value(1), OperatorSymbol.DIV, new Int64Value(4));
            Assert.IsType<BigDecimalValue>(quotient);
            Assert.Equal("0.25", quotient.getStringValue());
            // idiv truncates toward zero: -7 idiv 3 = -2, not -3. mod takes the dividend's sign:
            // -7 mod 3 = -1.
            Assert.Equal("-2", Eval(new Int64Value(-7), OperatorSymbol.IDIV, new Int64Value(3)).getStringValue());
            Assert.Equal("-1", Eval(new Int64Value(-7), OperatorSymbol.MOD, new Int64Value(3)).getStringValue());
            // Going past long.MaxValue does not wrap: the result is 2^63, 9223372036854775808.
            Assert.Equal("9223372036854775808", Eval(new Int64Value(long.MaxValue), OperatorSymbol.PLUS, new Int64Value(1)).getStringValue());
            // The untypedAtomic "3" becomes a double, so the sum's type is double although it
            // prints "4".
            Assert.Equal("4", Eval(new UntypedAtomicValue(StringView.tidy("3")), OperatorSymbol.PLUS, new Int64Value(1)).getStringValue());
            Assert.IsType<DoubleValue>(Eval(new UntypedAtomicValue(StringView.tidy("3")), OperatorSymbol.PLUS, new Int64Value(1)));
            // An empty operand gives an empty result, returned as null.
            Assert.Null(new ArithmeticExpression(Literal.makeEmptySequence(), OperatorSymbol.PLUS, Literal.makeLiteral(new Int64Value(1))).evaluateItem(Context));
        }

        [Fact]
        public void DivisionErrorsAndTypeErrors()
        {
            // Integer and decimal division by zero raise FOAR0001. Double division gives INF below
            // without an error.
            Assert.Equal("FOAR0001", Code(() => Eval(new Int64Value(1), OperatorSymbol.IDIV, new Int64Value(0))));
            Assert.Equal("FOAR0001", Code(() => Eval(new BigDecimalValue(1m), OperatorSymbol.DIV, new Int64Value(0))));
            // NaN idiv raises FOAR0002.
            Assert.Equal("FOAR0002", Code(() => Eval(new DoubleValue(double.NaN), OperatorSymbol.IDIV, new Int64Value(2))));
            Assert.Equal("INF", Eval(new DoubleValue(1), OperatorSymbol.DIV, new Int64Value(0)).getStringValue());
            // A string is never promoted to a number, so this is a type error.
            XPathException e = Assert.Throws<XPathException>(() => Eval(new StringValue("a"), OperatorSymbol.PLUS, new Int64Value(1)));
            Assert.Equal("XPTY0004", e.getErrorCodeQName().getLocalPart());
            Assert.True(e.isTypeError());
        }

        [Fact]
        public void RangeGivesAnIntegerRange()
        {
            // The untypedAtomic "6" is converted, so 3 to 6 holds 4 integers.
            Expression range = new RangeExpression(Literal.makeLiteral(new Int64Value(3)), Literal.makeLiteral(new UntypedAtomicValue(StringView.tidy("6"))));
            GroundedValue v = SequenceTool.toGroundedValue(range.iterate(Context));
            IntegerRange r = Assert.IsType<IntegerRange>(v);
            Assert.Equal(4, r.getLength());
            // subsequence starts at zero-based index 1 and takes 2 items, giving "4 5".
            Assert.Equal("4 5", r.subsequence(1, 2).getUnicodeStringValue().ToString());
            // A start greater than the end gives an empty range, not an error.
            Assert.Null(new RangeExpression(Literal.makeLiteral(new Int64Value(3)), Literal.makeLiteral(new Int64Value(2))).iterate(Context).next());
            // A double bound is rejected even when its value is whole; the error is raised by
            // iterate itself.
            Assert.Equal("XPTY0004", Code(() => new RangeExpression(Literal.makeLiteral(new DoubleValue(1)), Literal.makeLiteral(new Int64Value(2))).iterate(Context)));
        }

        [Fact]
        public void DateAndDurationArithmetic()
        {
            // 2024 is a leap year, so Feb 28 plus one day is Feb 29.
            AtomicValue d = DateValue.parseDate("2024-02-28");
            AtomicValue oneDay = DayTimeDurationValue.parseDayTimeDuration("P1D");
            Assert.Equal("2024-02-29", Eval(d, OperatorSymbol.PLUS, oneDay).getStringValue());
            Assert.Equal("2024-02-27", Eval(d, OperatorSymbol.MINUS, oneDay).getStringValue());
            // P1D × 1.5 = 36 hours = P1DT12H, and the operand order does not matter.
            Assert.Equal("P1DT12H", Eval(oneDay, OperatorSymbol.MULT, new DoubleValue(1.5)).getStringValue());
            Assert.Equal("P1DT12H", Eval(new DoubleValue(1.5), OperatorSymbol.MULT, oneDay).getStringValue());
            // P1D div 2 = PT12H, and PT12H div P1D = 0.5. A duration divided by a duration gives a
            // number.
            Assert.Equal("0.5", Eval(Eval(oneDay, OperatorSymbol.DIV, new Int64Value(2)) as AtomicValue, OperatorSymbol.DIV, oneDay).getStringValue());
            // Adding two dates is undefined, so it is a type error.
            Assert.Equal("XPTY0004", Code(() => Eval(d, OperatorSymbol.PLUS, d)));
        }
    }
}
