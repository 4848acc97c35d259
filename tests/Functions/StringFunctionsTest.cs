using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Xunit;

namespace Saxon.Tests.Functions
{
    public class StringFunctionsTest
    {
        private static readonly XPathContext Context = new Controller(new Configuration()).newXPathContext();

        private static Sequence call(SystemFunction f, params Sequence[] args) => f.call(Context, args);

        private static string str(SystemFunction f, params Sequence[] args) => call(f, args).head().getStringValue();

        private static Sequence seq(params Item[] items) => SequenceExtent.makeSequenceExtent(items);

        private static Sequence num(string s) => NumericValue.parseNumber(s);

        [Fact]
        public void StringFunctionsWorkOnCodePointsAndXmlWhitespace()
        {
            Assert.Equal("a1b", str(new Concat(), seq(new StringValue("a"), Int64Value.makeIntegerValue(1)), seq(new StringValue("b"))));
            Assert.Equal("x, y, z", str(new StringJoin(), seq(new StringValue("x"), new StringValue("y"), new StringValue("z")), new StringValue(", ")));
            Assert.Equal("", str(new StringJoin(), EmptySequence.getInstance(), new StringValue(",")));
            Assert.Equal("a b c", str(new NormalizeSpace_1(), new StringValue("\t a \r\n b  c\n")));
            Assert.Equal("a\u00A0b", str(new NormalizeSpace_1(), new StringValue(" a\u00A0b ")));
            Assert.Equal("3", str(new StringLength_1(), new StringValue("a\U0001F600b")));
            Assert.Equal("0", str(new StringLength_1(), EmptySequence.getInstance()));
            Assert.Equal("true", str(new Contains(), new StringValue("a\U0001F600b"), new StringValue("\U0001F600b")));
            Assert.Equal("true", str(new Contains(), EmptySequence.getInstance(), EmptySequence.getInstance()));
            Assert.Equal("false", str(new Contains(), EmptySequence.getInstance(), new StringValue("a")));
            Assert.Equal("A\U0001F600", str(new CodepointsToString(), seq(Int64Value.makeIntegerValue(65), Int64Value.makeIntegerValue(0x1F600))));
            foreach (long bad in new long[] { 0, 1, 0xD800, 0xFFFE, 0x110000, (1L << 32) + 65 })
            {
                XPathException e = Assert.Throws<XPathException>(() => call(new CodepointsToString(), seq(Int64Value.makeIntegerValue(bad))));
                Assert.Equal("FOCH0001", e.getErrorCodeQName().getLocalPart());
            }
            Configuration xml11 = new Configuration();
            xml11.setConfigurationProperty(Feature<string>.XML_VERSION, "1.1");
            Assert.Equal("\u0001", new CodepointsToString().call(new Controller(xml11).newXPathContext(), new Sequence[] { Int64Value.makeIntegerValue(1) }).head().getStringValue());
        }

        [Fact]
        public void RoundingKeepsTypeAndAppliesModeAndPrecision()
        {
            Assert.Equal("-2", str(new Round(), num("-2.5")));
            Assert.Equal("3", str(new Round(), num("2.5")));
            Assert.Equal("1.13", str(new Round(), num("1.125"), Int64Value.makeIntegerValue(2)));
            Assert.Equal("1200", str(new Round(), Int64Value.makeIntegerValue(1250), Int64Value.makeIntegerValue(-2), new StringValue("half-to-floor")));
            Assert.Equal("-1", str(new Round(), num("-0.5"), EmptySequence.getInstance(), new StringValue("half-away-from-zero")));
            Assert.Equal("1.2", str(new Round(), new DoubleValue(1.29), Int64Value.makeIntegerValue(1), new StringValue("floor")));
            Assert.IsType<FloatValue>(call(new Round(), new FloatValue(2.5f)));
            Assert.Equal("-0", str(new Round(), new DoubleValue(-0.4)));
            Assert.Same(EmptySequence.getInstance(), call(new Round(), EmptySequence.getInstance()));
            Assert.Equal("2", str(new RoundHalfToEven(), num("2.5")));
            Assert.Equal("4", str(new RoundHalfToEven(), num("3.5")));
            Assert.Equal("3.56", str(new RoundHalfToEven(), num("3.565"), Int64Value.makeIntegerValue(2)));
            Assert.Equal("35600", str(new RoundHalfToEven(), Int64Value.makeIntegerValue(35650), Int64Value.makeIntegerValue(-2)));
            Assert.IsType<DoubleValue>(call(new RoundHalfToEven(), new DoubleValue(0.5)));
            Assert.Equal("0", str(new RoundHalfToEven(), new DoubleValue(0.5)));
        }
    }
}
