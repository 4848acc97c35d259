using Saxon.Ejava.util;
using Xunit;

namespace Saxon.Tests
{
    public class StringTokenizerTest
    {
        [Fact]
        public void SplitsOnAnyDelimiterSkippingRunsAndCountsWithoutConsuming()
        {
            var tok = new StringTokenizer("  #all\t\n extension  restriction ", " \t\n\r", false);
            Assert.Equal(3, tok.countTokens());
            Assert.Equal("#all", tok.nextToken());
            Assert.Equal(2, tok.countTokens());
            Assert.Equal("extension", tok.nextToken());
            Assert.Equal("restriction", tok.nextToken());
            Assert.False(tok.hasMoreTokens());
            Assert.Throws<NoSuchElementException>(() => tok.nextToken());
            Assert.False(new StringTokenizer(" \r\n", " \t\n\r").hasMoreTokens());
        }

        [Fact]
        public void ReturnsEachDelimiterAsATokenWhenAsked()
        {
            var tok = new StringTokenizer("a,,b", ",", true);
            Assert.Equal(4, tok.countTokens());
            Assert.Equal(new[] { "a", ",", ",", "b" }, new[] { tok.nextToken(), tok.nextToken(), tok.nextToken(), tok.nextToken() });
        }
    }
}
