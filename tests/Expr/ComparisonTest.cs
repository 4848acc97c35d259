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
    public class ComparisonTest
    {
        private static readonly XPathContext Context = new Controller(new Configuration()).newXPathContext();

        /// <summary>
        /// Runs the action, which must throw an XPathException or a subclass, and returns the local
        /// part of its error code.
        /// </summary>
        private static string Code(System.Action a) => Assert.ThrowsAny<XPathException>(a).getErrorCodeQName().getLocalPart();

        private static Literal Lit(params Item[] items) => Literal.makeLiteral(SequenceTool.fromItems(items));

        private static UntypedAtomicValue U(string s) => new UntypedAtomicValue(StringView.tidy(s));

        private static bool General(OperatorSymbol op, Literal a, Literal b) => new GeneralComparison20(a, op, b).effectiveBooleanValue(Context);

        [Fact]
        public void GeneralComparisonConvertsUntypedByTheOtherOperand()
        {
            // Untyped "1.0" against an integer compares as a number, so 1.0 = 1.
            Assert.True(General(OperatorSymbol.EQUALS, Lit(U("1.0")), Lit(new Int64Value(1))));
            // Against a string it compares as a string, and "1.0" differs from "1".
            Assert.False(General(OperatorSymbol.EQUALS, Lit(U("1.0")), Lit(new StringValue("1"))));
            // Two untyped operands compare as strings, where "10" sorts before "9".
            Assert.True(General(OperatorSymbol.LT, Lit(U("10")), Lit(U("9"))));
            Assert.True(General(OperatorSymbol.GT, Lit(U("10")), Lit(new Int64Value(9))));
            // Untyped takes the type of the other operand, here a dayTimeDuration: 1 hour < 2
            // hours.
            Assert.True(General(OperatorSymbol.LT, Lit(U("PT1H")), Lit(DayTimeDurationValue.parseDayTimeDuration("PT2H"))));
            // "x" cannot become a number, so the conversion fails with FORG0001 rather than
            // yielding false.
            Assert.Equal("FORG0001", Code(() => General(OperatorSymbol.EQUALS, Lit(U("x")), Lit(new Int64Value(1)))));
            // Existential over both sequences: 2 matches the double 2.0.
            Assert.True(General(OperatorSymbol.EQUALS, Lit(new Int64Value(1), new Int64Value(2)), Lit(new Int64Value(3), new DoubleValue(2))));
            Assert.True(General(OperatorSymbol.NE, Lit(new Int64Value(1), new Int64Value(2)), Lit(new Int64Value(1))));
            // Empty operand: false, no error.
            Assert.False(General(OperatorSymbol.EQUALS, Literal.makeEmptySequence(), Lit(new Int64Value(1))));
            // A string against an integer is a type error.
            Assert.Equal("XPTY0004", Code(() => General(OperatorSymbol.EQUALS, Lit(new StringValue("1")), Lit(new Int64Value(1)))));
            // The 1.0-compatible comparison converts instead: "1" = 1.
            Assert.True(new GeneralComparison10(Lit(new StringValue("1")), OperatorSymbol.EQUALS, Lit(new Int64Value(1))).effectiveBooleanValue(Context));
            // Against a boolean the string is turned into a boolean, and a non-empty string is
            // true.
            Assert.True(new GeneralComparison10(Lit(new StringValue("x")), OperatorSymbol.EQUALS, Lit(BooleanValue.TRUE)).effectiveBooleanValue(Context));
        }

        [Fact]
        public void ValueComparisonRules()
        {
            Item Eval(OperatorSymbol op, Literal a, Literal b) => new ValueComparison(a, op, b).evaluateItem(Context);
            Assert.Equal(BooleanValue.TRUE, Eval(OperatorSymbol.FEQ, Lit(new Int64Value(1)), Lit(new DoubleValue(1))));
            // In a value comparison untyped is treated as a string.
            Assert.Equal(BooleanValue.TRUE, Eval(OperatorSymbol.FEQ, Lit(U("a")), Lit(new StringValue("a"))));
            // NaN is unequal to everything, itself included.
            Assert.Equal(BooleanValue.TRUE, Eval(OperatorSymbol.FNE, Lit(new DoubleValue(double.NaN)), Lit(new DoubleValue(double.NaN))));
            Assert.Equal(BooleanValue.FALSE, Eval(OperatorSymbol.FLT, Lit(new DoubleValue(double.NaN)), Lit(new DoubleValue(1))));
            // An empty operand gives an empty result, returned as null.
            Assert.Null(Eval(OperatorSymbol.FEQ, Literal.makeEmptySequence(), Lit(new Int64Value(1))));
            Assert.Equal("XPTY0004", Code(() => Eval(OperatorSymbol.FEQ, Lit(new StringValue("1")), Lit(new Int64Value(1)))));
            // Untyped is not cast to the number here, unlike in a general comparison.
            Assert.Equal("XPTY0004", Code(() => Eval(OperatorSymbol.FEQ, Lit(U("1")), Lit(new Int64Value(1)))));
            Assert.Equal("XPTY0004", Code(() => Eval(OperatorSymbol.FLT, Lit(BooleanValue.TRUE), Lit(new DoubleValue(1)))));
            // Plain xs:duration values have no ordering.
            Assert.Equal("XPTY0004", Code(() => Eval(OperatorSymbol.FLT, Lit(DurationValue.parseDuration("P1D")), Lit(DurationValue.parseDuration("P2D")))));
            // A value comparison takes at most one item per side.
            Assert.Equal("XPTY0004", Code(() => Eval(OperatorSymbol.FEQ, Lit(new Int64Value(1), new Int64Value(2)), Lit(new Int64Value(1)))));
            Assert.True(new CompareToIntegerConstant(Lit(new DoubleValue(2.5)), OperatorSymbol.FGT, 2).effectiveBooleanValue(Context));
            Assert.True(new CompareToIntegerConstant(Lit(new DoubleValue(double.NaN)), OperatorSymbol.FNE, 2).effectiveBooleanValue(Context));
            Assert.True(new CompareToStringConstant(Lit(new StringValue("b")), OperatorSymbol.FGE, StringView.tidy("abc")).effectiveBooleanValue(Context));
        }

        [Fact]
        public void FloatComparedWithDecimalPromotesTheDecimalToFloat()
        {
            // The decimal is promoted to float, so both sides compare as the same float.
            AtomicValue f = new FloatValue(0.1f), d = BigDecimalValue.makeDecimalValue("0.1", true).asAtomic();
            Assert.True(new ValueComparison(Lit(d), OperatorSymbol.FEQ, Lit(f)).effectiveBooleanValue(Context));
            Assert.False(new ValueComparison(Lit(f), OperatorSymbol.FLT, Lit(d)).effectiveBooleanValue(Context));
            Assert.True(General(OperatorSymbol.EQUALS, Lit(f), Lit(d)));
            // Equal values must hash alike, or grouping and distinct lookups would split them.
            Assert.Equal(f.GetHashCode(), d.GetHashCode());
        }
    }
}
