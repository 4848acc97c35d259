using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.tree.iter;
using Saxon.Hej.value;
using Xunit;
using static Saxon.Tests.Functions.XPathFn;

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
            // Arguments are atomized, so the integer 1 becomes "1".
            Assert.Equal("a1b", str(new Concat(), seq(new StringValue("a"), Int64Value.makeIntegerValue(1)), seq(new StringValue("b"))));
            Assert.Equal("x, y, z", str(new StringJoin(), seq(new StringValue("x"), new StringValue("y"), new StringValue("z")), new StringValue(", ")));
            Assert.Equal("", str(new StringJoin(), EmptySequence.getInstance(), new StringValue(",")));
            Assert.Equal("a b c", str(new NormalizeSpace_1(), new StringValue("\t a \r\n b  c\n")));
            // Only XML whitespace collapses; U+00A0 is kept.
            Assert.Equal("a\u00A0b", str(new NormalizeSpace_1(), new StringValue(" a\u00A0b ")));
            // Counts code points, so the surrogate pair is one character: 3, not 4.
            Assert.Equal("3", str(new StringLength_1(), new StringValue("a\U0001F600b")));
            Assert.Equal("0", str(new StringLength_1(), EmptySequence.getInstance()));
            Assert.Equal("true", str(new Contains(), new StringValue("a\U0001F600b"), new StringValue("\U0001F600b")));
            // An empty sequence is treated as "", and every string contains "".
            Assert.Equal("true", str(new Contains(), EmptySequence.getInstance(), EmptySequence.getInstance()));
            Assert.Equal("false", str(new Contains(), EmptySequence.getInstance(), new StringValue("a")));
            Assert.Equal("A\U0001F600", str(new CodepointsToString(), seq(Int64Value.makeIntegerValue(65), Int64Value.makeIntegerValue(0x1F600))));
            // Each value is outside XML 1.0 characters or Unicode. (1<<32)+65 checks the value is
            // not truncated to 'A'.
            foreach (long bad in new long[] { 0, 1, 0xD800, 0xFFFE, 0x110000, (1L << 32) + 65 })
            {
                XPathException e = Assert.Throws<XPathException>(() => call(new CodepointsToString(), seq(Int64Value.makeIntegerValue(bad))));
                Assert.Equal("FOCH0001", e.getErrorCodeQName().getLocalPart());
            }
            Configuration xml11 = new Configuration();
            xml11.setConfigurationProperty(Feature<string>.XML_VERSION, "1.1");
            // XML 1.1 allows U+0001, so the same call succeeds under that configuration.
            Assert.Equal("\u0001", new CodepointsToString().call(new Controller(xml11).newXPathContext(), new Sequence[] { Int64Value.makeIntegerValue(1) }).head().getStringValue());
        }

        [Fact]
        public void SubstringCaseTranslateAndNormalization()
        {
            // round(1.5)=2 and round(2.6)=3 give positions 2..4: "234". Start 0 with length 3
            // keeps only positions 1 and 2: "12".
            Assert.Equal(" car|ada|234|12||", X("substring('motor car', 6), substring('metadata', 4, 3), substring('12345', 1.5, 2.6), substring('12345', 0, 3), substring('12345', 5, -3), substring((), 1)"));
            // A NaN start gives "". -42 + INF keeps everything. -INF + INF is NaN, which gives "".
            Assert.Equal("|12345|", X("substring('12345', 0 div 0e0, 3), substring('12345', -42, 1 div 0e0), substring('12345', -1 div 0e0, 1 div 0e0)"));
            Assert.Equal("\U0001F600|2", X("substring('a\U0001F600b', 2, 1), string-length('a\U0001F600')"));
            // ß upper-cases to "SS", so the length changes.
            Assert.Equal("ABCD0SS|abc!d", X("upper-case('abCd0\u00DF'), lower-case('ABc!D')"));
            // Characters with no counterpart in the third string are deleted. A repeated character
            // uses its first mapping.
            Assert.Equal("BAr|AAA|x", X("translate('bar', 'abc', 'ABC'), translate('--aaa--', 'abc-', 'ABC'), translate('a', 'aa', 'xy')"));
            // NFD splits é into 2 code points. The default is NFC. The form name is trimmed and
            // case-insensitive, and '' means no normalisation.
            Assert.Equal("2|\u00E9|fi|2", X("string-length(normalize-unicode('\u00E9', 'NFD')), normalize-unicode('e\u0301'), normalize-unicode('\uFB01', ' nfkc '), string-length(normalize-unicode('e\u0301', ''))"));
            Assert.Equal("FOCH0003", Err("normalize-unicode('a', 'NFX')"));
            Assert.Equal("84|104|233|114|true", X("string-to-codepoints('Th\u00E9r'), string-to-codepoints('') instance of empty-sequence()"));
            Assert.Equal("true|false|true", X("codepoint-equal('abcd', 'abcd'), codepoint-equal('abcd', 'abcd '), codepoint-equal((), 'a') instance of empty-sequence()"));
            Assert.Equal("ungrateful1|a-b|ab|a b", X("concat('un', 'grateful', 1, ()), string-join(('a', 'b'), '-'), string-join(('a', 'b')), normalize-space('  a \n b ')"));
            Assert.Equal("1|x|x", X("string-length(), normalize-space(), /*/*/string()"));
            // Inside an inline function the context item is absent, so the zero-argument form is
            // XPDY0002.
            Assert.Equal("XPDY0002", Err("(function() { string-length() })()"));
        }

        [Fact]
        public void CollationsDecideComparisonAndSubstringMatching()
        {
            const string CaseBlind = "'http://saxon.sf.net/collation?lang=en;ignore-case=yes'";
            // An empty second argument counts as "", so ends-with is true.
            Assert.Equal("true|true|true|true|false", X("contains('tattoo', 't'), starts-with('tattoo', 'tat'), ends-with('tattoo', 'too'), ends-with('tattoo', ()), starts-with('', 'a')"));
            // After an empty search string, the whole input is returned.
            Assert.Equal("t||too||abc", X("substring-before('tattoo', 'attoo'), substring-before('tattoo', 'tatto'), substring-after('tattoo', 'tat'), substring-after('tattoo', 'x'), substring-after('abc', '')"));
            // By code point 'a' (97) > 'B' (66). Ignoring case, a < b gives -1.
            Assert.Equal("1|-1|0|true", X($"compare('a', 'B'), compare('a', 'B', {CaseBlind}), compare('a', 'A', {CaseBlind}), compare((), 'A') instance of empty-sequence()"));
            // The returned substring keeps the input's original case.
            Assert.Equal("true|Ta", X($"starts-with('Tattoo', 'tat', {CaseBlind}), substring-before('TaTtoo', 'tto', {CaseBlind})"));
            // A surrogate pair before the match must not shift the split point.
            Assert.Equal("a\U0001F600b|c", X($"substring-before('a\U0001F600bXc', 'x', {CaseBlind}), substring-after('a\U0001F600bXc', 'x', {CaseBlind})"));
            Assert.Equal("FOCH0002", Err("compare('a', 'b', 'http://example.com/no-such-collation')"));
            // Keys are equal exactly when the collation treats the strings as equal.
            Assert.Equal("true|false|xs:base64Binary", X($"collation-key('a', {CaseBlind}) = collation-key('A', {CaseBlind}), collation-key('a') = collation-key('A'), if (collation-key('a') instance of xs:base64Binary) then 'xs:base64Binary' else 'no'"));
            // The search token is trimmed. A token that is only whitespace never matches.
            Assert.Equal("true|true|false|true|false", X($"contains-token('red green blue ', ' green'), contains-token(('a b', 'c'), 'c'), contains-token('red', 'RED'), contains-token('red', 'RED', {CaseBlind}), contains-token('abc', ' ')"));
            Assert.Equal(NamespaceConstant.CODEPOINT_COLLATION_URI, X("default-collation()"));
        }

        [Fact]
        public void UriEscapingFunctionsEscapeTheirOwnCharacterSets()
        {
            // '%' itself becomes %25, and every reserved character is escaped.
            Assert.Equal("http%3A%2F%2Fwww.example.com%2F00%2FLos%2520Angeles%23ocean", X("encode-for-uri('http://www.example.com/00/Los%20Angeles#ocean')"));
            // '~' stays. Non-ASCII characters are escaped as their UTF-8 bytes.
            Assert.Equal("~b%C3%A9b%C3%A9%F0%9F%98%80", X("encode-for-uri('~b\u00E9b\u00E9\U0001F600')"));
            // iri-to-uri leaves '%' alone but escapes space and braces.
            Assert.Equal("http://www.example.com/~b%C3%A9b%C3%A9/a%20b%7B%7D%", X("iri-to-uri('http://www.example.com/~b\u00E9b\u00E9/a b{}%')"));
            // Only non-ASCII is escaped; spaces and quotes stay.
            Assert.Equal("window.open(\"http://www.example.com/~b%C3%A9b%C3%A9 x\");", X("escape-html-uri('window.open(\"http://www.example.com/~b\u00E9b\u00E9 x\");')"));
        }

        [Fact]
        public void RoundingKeepsTypeAndAppliesModeAndPrecision()
        {
            // Halves round toward positive infinity, so -2.5 gives -2.
            Assert.Equal("-2", str(new Round(), num("-2.5")));
            Assert.Equal("3", str(new Round(), num("2.5")));
            Assert.Equal("1.13", str(new Round(), num("1.125"), Int64Value.makeIntegerValue(2)));
            // Precision -2 rounds to hundreds. half-to-floor takes 1250 down to 1200.
            Assert.Equal("1200", str(new Round(), Int64Value.makeIntegerValue(1250), Int64Value.makeIntegerValue(-2), new StringValue("half-to-floor")));
            // An empty precision means 0.
            Assert.Equal("-1", str(new Round(), num("-0.5"), EmptySequence.getInstance(), new StringValue("half-away-from-zero")));
            Assert.Equal("1.2", str(new Round(), new DoubleValue(1.29), Int64Value.makeIntegerValue(1), new StringValue("floor")));
            // The result keeps the argument's numeric type.
            Assert.IsType<FloatValue>(call(new Round(), new FloatValue(2.5f)));
            // The sign of zero is kept.
            Assert.Equal("-0", str(new Round(), new DoubleValue(-0.4)));
            Assert.Same(EmptySequence.getInstance(), call(new Round(), EmptySequence.getInstance()));
            // Ties go to the even neighbour: 2.5 → 2, 3.5 → 4, and 35650 at -2 → 35600.
            Assert.Equal("2", str(new RoundHalfToEven(), num("2.5")));
            Assert.Equal("4", str(new RoundHalfToEven(), num("3.5")));
            Assert.Equal("3.56", str(new RoundHalfToEven(), num("3.565"), Int64Value.makeIntegerValue(2)));
            Assert.Equal("35600", str(new RoundHalfToEven(), Int64Value.makeIntegerValue(35650), Int64Value.makeIntegerValue(-2)));
            Assert.IsType<DoubleValue>(call(new RoundHalfToEven(), new DoubleValue(0.5)));
            Assert.Equal("0", str(new RoundHalfToEven(), new DoubleValue(0.5)));
        }
    }
}
