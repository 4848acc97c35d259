using Saxon.Ejava.lang;
using Saxon.Ejava.util;
using Xunit;

namespace Saxon.Tests
{
    public class OptionalTest
    {
        [Fact]
        public void EqualityFollowsPresenceAndValueAndEmptyHasNoValue()
        {
            Assert.Equal(Optional<bool>.empty(), Optional<bool>.empty());
            Assert.Equal(Optional<bool>.of(true), Optional<bool>.of(true));
            Assert.NotEqual(Optional<bool>.of(false), Optional<bool>.of(true));
            Assert.NotEqual(Optional<bool>.empty(), Optional<bool>.of(false));
            Assert.False(Optional<string>.ofNullable(null).isPresent());
            Assert.Throws<NullPointerException>(() => Optional<string>.of(null));
            Assert.Throws<NoSuchElementException>(() => Optional<bool>.empty().get());
        }
    }
}
