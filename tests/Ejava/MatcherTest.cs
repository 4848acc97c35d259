using Saxon.Ejava.lang;
using Saxon.Ejava.util.regex;
using Xunit;

namespace Saxon.Tests
{
    public class MatcherTest
    {
        [Fact]
        public void MatchesNeedsTheWholeInputWhileFindSteps()
        {
            Assert.False(Pattern.compile("a|ab").matcher("abc").matches());
            Assert.True(Pattern.compile("a|ab").matcher("ab").matches());
            var m = Pattern.compile("^([^@]*@)?([^:]+)(:([^:]*))?$").matcher("example.com");
            Assert.True(m.find());
            Assert.Equal("example.com", m.group(2));
            Assert.Null(m.group(1));
            Assert.Null(m.group(4));
            var v6 = Pattern.compile("^([^@]*@)?(\\[[^]]*])(:([^:]*))?$").matcher("user@[::1]:8080");
            Assert.True(v6.find());
            Assert.Equal("[::1]", v6.group(2));
            Assert.Equal("8080", v6.group(4));
            var digits = Pattern.compile("[0-9]").matcher("a1b22");
            Assert.True(digits.find());
            Assert.True(digits.find());
            Assert.True(digits.find());
            Assert.Equal("2", digits.group(0));
            Assert.False(digits.find());
            Assert.Throws<IllegalStateException>(() => digits.group(0));
        }

        [Fact]
        public void ReplaceAllReadsJavaReplacementSyntax()
        {
            Assert.Equal("0A1B", Pattern.compile("[ \\n\\r\\t_]").matcher(" 0A_1\tB").replaceAll(""));
            Assert.Equal("b-a $ x", Pattern.compile("(a)(b)").matcher("ab x").replaceAll("$2-$1 \\$"));
            Assert.Throws<IllegalArgumentException>(() => Pattern.compile("a").matcher("a").replaceAll("$x"));
        }
    }
}
