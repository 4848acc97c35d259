using Xunit;
using static Saxon.Tests.Functions.XPathFn;

namespace Saxon.Tests.Type
{
    public class CoercionPlanTest
    {
        [Fact]
        public void CoercionToUnionAndNamespaceSensitiveTypes()
        {
            // union: untypedAtomic cast to the first member type it fits; other values not promoted to a member are rejected
            Assert.Equal("true|12", X("function($x as xs:numeric) { $x instance of xs:double, $x }(xs:untypedAtomic('12'))"));
            Assert.Equal("FORG0001", Err("function($x as xs:numeric) { $x }(xs:untypedAtomic('x'))"));
            Assert.Equal("XPTY0004", Err("function($x as xs:numeric) { $x }('12')"));
            // namespace-sensitive: no cast from untypedAtomic
            Assert.Equal("XPTY0117", Err("function($q as xs:QName) { $q }(xs:untypedAtomic('a'))"));
        }
    }
}
