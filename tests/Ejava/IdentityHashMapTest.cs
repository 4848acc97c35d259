using Saxon.Ejava.util;
using Xunit;

namespace Saxon.Tests
{
    public class IdentityHashMapTest
    {
        [Fact]
        public void EqualButDistinctKeysAreSeparateEntries()
        {
            string k1 = new string('k', 2), k2 = new string('k', 2);
            var map = new IdentityHashMap<string, string>();
            Assert.Null(map.Put(k1, "first"));
            Assert.Null(map.Get(k2));
            map.Put(k2, "second");
            Assert.Equal(2, map.Count);
            Assert.Equal("first", map.Put(k1, "third"));
            Assert.Equal("third", map.Get(k1));
        }
    }
}
