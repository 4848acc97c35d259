using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.tree.iter;
using Saxon.Hej.value;
using Xunit;
using static Saxon.Tests.Functions.FnCalls;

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

        private const string CaseBlind = "http://saxon.sf.net/collation?lang=en;ignore-case=yes";

        [Fact]
        public void SubstringCaseTranslateAndNormalization()
        {
            Assert.Equal(" car", Fn("substring", "motor car", 6.0));
            Assert.Equal("ada", Fn("substring", "metadata", 4.0, 3.0));
            Assert.Equal("234", Fn("substring", "12345", 1.5, 2.6));
            Assert.Equal("12", Fn("substring", "12345", 0.0, 3.0));
            Assert.Equal("", Fn("substring", "12345", 5.0, -3.0));
            Assert.Equal("", Fn("substring", "12345", double.NaN, 3.0));
            Assert.Equal("12345", Fn("substring", "12345", -42.0, double.PositiveInfinity));
            Assert.Equal("", Fn("substring", "12345", double.NegativeInfinity, double.PositiveInfinity));
            Assert.Equal("\U0001F600", Fn("substring", "a\U0001F600b", 2.0, 1.0));
            Assert.Equal("", Fn("substring", null, 1.0));
            Assert.Equal("ABCD0SS", Fn("upper-case", "abCd0\u00DF"));
            Assert.Equal("abc!d", Fn("lower-case", "ABc!D"));
            Assert.Equal("BAr", Fn("translate", "bar", "abc", "ABC"));
            Assert.Equal("AAA", Fn("translate", "--aaa--", "abc-", "ABC"));
            Assert.Equal("x", Fn("translate", "a", "aa", "xy"));
            Assert.Equal(2, Fn("normalize-unicode", "\u00E9", "NFD").Length);
            Assert.Equal("\u00E9", Fn("normalize-unicode", "e\u0301"));
            Assert.Equal("fi", Fn("normalize-unicode", "\uFB01", " nfkc "));
            Assert.Equal("e\u0301", Fn("normalize-unicode", "e\u0301", ""));
            Assert.Equal("FOCH0003", Error("normalize-unicode", "a", "NFX"));
            Assert.Equal("84|104|233|114", Fn("string-to-codepoints", "Th\u00E9r"));
            Assert.Equal("()", Fn("string-to-codepoints", ""));
            Assert.Equal("true", Fn("codepoint-equal", "abcd", "abcd"));
            Assert.Equal("false", Fn("codepoint-equal", "abcd", "abcd "));
            Assert.Equal("()", Fn("codepoint-equal", null, "a"));
            Assert.Equal("ungrateful1", Fn("concat", "un", "grateful", 1L, null));
            Assert.Equal("ab", Fn("string-join", SequenceExtent.makeSequenceExtent(new Item[] { new StringValue("a"), new StringValue("b") })));
            Assert.Equal("2", Fn("string-length", "a\U0001F600"));
            XPathContextMinor focus = Context.newMinorContext();
            focus.setCurrentIterator(new ManualIterator(Int64Value.makeIntegerValue(-12)));
            Assert.Equal("3", CallIn(focus, "string-length").head().getStringValue());
            focus.setCurrentIterator(new ManualIterator(new StringValue(" a\n b ")));
            Assert.Equal("a b", CallIn(focus, "normalize-space").head().getStringValue());
            Assert.Equal("XPDY0002", Assert.Throws<XPathException>(() => CallIn(Context, "string-length")).getErrorCodeQName().getLocalPart());
        }

        [Fact]
        public void CollationsDecideComparisonAndSubstringMatching()
        {
            Assert.Equal("true|true|true|true", string.Join("|", Fn("contains", "tattoo", "t"), Fn("starts-with", "tattoo", "tat"), Fn("ends-with", "tattoo", "too"), Fn("ends-with", "tattoo", null)));
            Assert.Equal("false", Fn("starts-with", "", "a"));
            Assert.Equal("t||too|", string.Join("|", Fn("substring-before", "tattoo", "attoo"), Fn("substring-before", "tattoo", "tatto"), Fn("substring-after", "tattoo", "tat"), Fn("substring-after", "tattoo", "x")));
            Assert.Equal("abc", Fn("substring-after", "abc", ""));
            Assert.Equal("1", Fn("compare", "a", "B"));
            Assert.Equal("-1", Fn("compare", "a", "B", CaseBlind));
            Assert.Equal("0", Fn("compare", "a", "A", CaseBlind));
            Assert.Equal("()", Fn("compare", null, "A"));
            Assert.Equal("true", Fn("starts-with", "Tattoo", "tat", CaseBlind));
            Assert.Equal("FOCH0002", Error("compare", "a", "b", "http://example.com/no-such-collation"));
            Assert.Equal(Fn("collation-key", "a", CaseBlind), Fn("collation-key", "A", CaseBlind));
            Assert.NotEqual(Fn("collation-key", "a"), Fn("collation-key", "A"));
            Assert.IsType<Base64BinaryValue>(Call("collation-key", "a").head());
            Assert.Equal("true", Fn("contains-token", "red green blue ", " green"));
            Assert.Equal("true", Fn("contains-token", SequenceExtent.makeSequenceExtent(new Item[] { new StringValue("a b"), new StringValue("c") }), "c"));
            Assert.Equal("false", Fn("contains-token", "red", "RED"));
            Assert.Equal("true", Fn("contains-token", "red", "RED", CaseBlind));
            Assert.Equal("false", Fn("contains-token", "abc", " "));
            Assert.Equal(NamespaceConstant.CODEPOINT_COLLATION_URI, Fn("default-collation"));
        }

        [Fact]
        public void UriEscapingFunctionsEscapeTheirOwnCharacterSets()
        {
            Assert.Equal("http%3A%2F%2Fwww.example.com%2F00%2FLos%2520Angeles%23ocean", Fn("encode-for-uri", "http://www.example.com/00/Los%20Angeles#ocean"));
            Assert.Equal("~b%C3%A9b%C3%A9%F0%9F%98%80", Fn("encode-for-uri", "~b\u00E9b\u00E9\U0001F600"));
            Assert.Equal("http://www.example.com/~b%C3%A9b%C3%A9/a%20b%7B%7D%", Fn("iri-to-uri", "http://www.example.com/~b\u00E9b\u00E9/a b{}%"));
            Assert.Equal("window.open('http://www.example.com/~b%C3%A9b%C3%A9 x');", Fn("escape-html-uri", "window.open('http://www.example.com/~b\u00E9b\u00E9 x');"));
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
