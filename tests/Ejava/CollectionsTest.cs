using System;
using System.Collections.Generic;
using Saxon.Ejava.util;
using Xunit;

namespace Saxon.Tests
{
    public class CollectionsTest
    {
        [Fact]
        public void SingletonListIsReadOnlyAndDisjointLooksForAnyCommonElement()
        {
            IList<string> one = Collections.singletonList("x");
            Assert.Equal(new[] { "x" }, one);
            Assert.Throws<NotSupportedException>(() => one[0] = "y");
            var a = new HashSet<string> { "p", "q" };
            Assert.True(Collections.disjoint(a, new HashSet<string> { "r" }));
            Assert.False(Collections.disjoint(a, new HashSet<string> { "r", "q" }));
            Assert.True(Collections.disjoint(a, new HashSet<string>()));
        }
    }
}
