using Saxon.Hej.expr.sort;
using Saxon.Hej.str;
using Xunit;

namespace Saxon.Tests.Sort
{
    public class CodepointCollatorTest
    {
        private static UnicodeString U(string s) => StringView.tidy(s);

        private static void Same(object a, object b) => Assert.True(a.Equals(b) && a.GetHashCode() == b.GetHashCode());

        private static void Differ(object a, object b) => Assert.False(a.Equals(b));

        [Fact]
        public void OrdersByCodePointSoAstralCharactersFollowTheBmp()
        {
            var c = CodepointCollator.getInstance();
            // U+1F600 is a surrogate pair in UTF-16, which would sort it before U+FF21.
            Assert.True(c.compareStrings(U("\uFF21"), U("\U0001F600")) < 0);
            Assert.True(c.compareStrings(U("ab"), U("abc")) < 0);
            Assert.False(c.comparesEqual(U("a"), U("A")));
            // Equal strings containing an astral character must give keys that are equal and hash
            // alike.
            Same(c.getCollationKey(U("x\U0001F600")), c.getCollationKey(U("x\U0001F600")));
        }

        [Fact]
        public void FindsSubstringsByCodePoints()
        {
            var c = CodepointCollator.getInstance();
            // Each U+1F600 counts as one code point. substringBefore and substringAfter split at
            // the first occurrence, so the text after it still holds the second one.
            UnicodeString s = U("a\U0001F600b\U0001F600c");
            Assert.True(c.contains(s, U("\U0001F600c")));
            Assert.True(c.startsWith(s, U("")) && c.endsWith(s, U("c")) && !c.endsWith(U("c"), s));
            Assert.Equal("a", c.substringBefore(s, U("\U0001F600")).ToString());
            Assert.Equal("b\U0001F600c", c.substringAfter(s, U("\U0001F600")).ToString());
            Assert.Equal("", c.substringAfter(s, U("z")).ToString());
        }
    }
}
