using Saxon.Ejava.util;
using Xunit;

namespace Saxon.Tests
{
    public class LocaleTest
    {
        [Fact]
        public void PrintsPresentPartsJoinedByUnderscores()
        {
            Assert.Equal("en", new Locale("EN", "", "").ToString());
            Assert.Equal("en_US", new Locale("en", "us", "").ToString());
            Assert.Equal("en_US_POSIX", new Locale("en", "US", "POSIX").ToString());
            Assert.Equal("de__POSIX", new Locale("de", "", "POSIX").ToString());
        }
    }
}
