using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.value;
using Xunit;

namespace Saxon.Tests.Value
{
    public class WhitespaceTest
    {
        [Fact]
        public void FacetActionsTrimAndTokenizeTreatOnlyXmlWhitespaceAsWhite()
        {
            // U+00A0 is not XML whitespace, so every operation below keeps it.
            UnicodeString s = StringView.of("\t a\u00A0 \r\n b  ");
            // Collapse turns each run of whitespace into one space and trims the ends. Normalize
            // maps tab, CR and LF to a space one for one, so the length is kept.
            Assert.Equal("a\u00A0 b", Whitespace.collapseWhitespace(s).ToString());
            Assert.Equal("  a\u00A0    b  ", Whitespace.normalizeWhitespace(s).ToString());
            // PRESERVE returns the same instance.
            Assert.Same(s, Whitespace.applyWhitespaceNormalization(Whitespace.PRESERVE, s));
            Assert.Equal("a\u00A0 \r\n b", Whitespace.trim(s).ToString());
            Assert.Equal("x", Whitespace.trim(" x\n"));
            Assert.True(Whitespace.isAllWhite(StringView.of(" \t\r\n")));
            Assert.False(Whitespace.isAllWhite(StringView.of(" \u00A0")));
            // Tokens split only on XML whitespace. next() returns null once the tokens are
            // exhausted.
            Whitespace.Tokenizer tokens = new Whitespace.Tokenizer(s);
            Assert.Equal("a\u00A0", tokens.next().getStringValue());
            Assert.Equal("b", tokens.next().getStringValue());
            Assert.Null(tokens.next());
        }
    }
}
