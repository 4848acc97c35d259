using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Xunit;

namespace Saxon.Tests.Expr
{
    public class CastExpressionTest
    {
        private static readonly XPathContext Context = new Controller(new Configuration()).newXPathContext();

        private static Literal Lit(params Item[] items) => Literal.makeLiteral(SequenceTool.fromItems(items));

        private static string Code(System.Action a) => Assert.ThrowsAny<XPathException>(a).getErrorCodeQName().getLocalPart();

        [Fact]
        public void CastConvertsOrFailsWithTheRightError()
        {
            // Whitespace around untyped input is trimmed; the integer is held as Int64Value.
            Item i = new CastExpression(Lit(new UntypedAtomicValue(StringView.tidy(" 12 "))), BuiltInAtomicType.INTEGER, false).evaluateItem(Context);
            Assert.Equal("12", i.getStringValue());
            Assert.IsType<Int64Value>(i);
            // Double to integer truncates: 3.7 gives 3.
            Assert.Equal("3", new CastExpression(Lit(new DoubleValue(3.7)), BuiltInAtomicType.INTEGER, false).evaluateItem(Context).getStringValue());
            // With empty allowed, empty input gives an empty result; without it, XPTY0004.
            Assert.Null(new CastExpression(Literal.makeEmptySequence(), BuiltInAtomicType.INTEGER, true).evaluateItem(Context));
            Assert.Equal("XPTY0004", Code(() => new CastExpression(Literal.makeEmptySequence(), BuiltInAtomicType.INTEGER, false).evaluateItem(Context)));
            Assert.Equal("FORG0001", Code(() => new CastExpression(Lit(new StringValue("abc")), BuiltInAtomicType.INTEGER, false).evaluateItem(Context)));
            // 300 is outside the byte range -128..127, a value error like bad lexical form.
            Assert.Equal("FORG0001", Code(() => new CastExpression(Lit(new Int64Value(300)), BuiltInAtomicType.BYTE, false).evaluateItem(Context)));
            // Integer to date is not a permitted cast, a type error rather than FORG0001.
            Assert.Equal("XPTY0004", Code(() => new CastExpression(Lit(new Int64Value(1)), BuiltInAtomicType.DATE, false).evaluateItem(Context)));
            Assert.Equal("XPTY0004", Code(() => new CastExpression(Lit(new Int64Value(1), new Int64Value(2)), BuiltInAtomicType.STRING, false).evaluateItem(Context)));

            // castable answers false instead of raising: Feb 31 is invalid, integer to date is not
            // allowed, and empty is not allowed.
            Assert.True(new CastableExpression(Lit(new StringValue("2024-01-31")), BuiltInAtomicType.DATE, false).effectiveBooleanValue(Context));
            Assert.False(new CastableExpression(Lit(new StringValue("2024-02-31")), BuiltInAtomicType.DATE, false).effectiveBooleanValue(Context));
            Assert.False(new CastableExpression(Lit(new Int64Value(1)), BuiltInAtomicType.DATE, false).effectiveBooleanValue(Context));
            Assert.False(new CastableExpression(Literal.makeEmptySequence(), BuiltInAtomicType.DATE, false).effectiveBooleanValue(Context));

            // Integers are decimals, so instance of decimal+ holds. Two items fail "?", and empty
            // fails exactly-one.
            Assert.True(new InstanceOfExpression(Lit(new Int64Value(1), new Int64Value(2)), SequenceType.oneOrMore(BuiltInAtomicType.DECIMAL)).effectiveBooleanValue(Context));
            Assert.False(new InstanceOfExpression(Lit(new Int64Value(1), new Int64Value(2)), SequenceType.optional(BuiltInAtomicType.INTEGER)).effectiveBooleanValue(Context));
            Assert.False(new InstanceOfExpression(Literal.makeEmptySequence(), SequenceType.SINGLE_INTEGER).effectiveBooleanValue(Context));
        }
    }
}
