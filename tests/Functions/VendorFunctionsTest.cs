using Xunit;
using static Saxon.Tests.Functions.XPathFn;

namespace Saxon.Tests.Functions
{
    /// <summary>The saxon: functions that the base configuration offers.</summary>
    public class VendorFunctionsTest
    {
        [Fact]
        public void MapUntypedContainsComparesAsGeneralComparison()
        {
            Assert.Equal("true|true|true|false|true|false", X(
                "for-each((['a', map{'a':1, xs:date('2020-01-01Z'):1}], [' 2.0 ', map{2:1}], ['2020-01-01Z', map{'a':1, xs:date('2020-01-01Z'):1}], ['b', map{'a':1}]), " +
                "  function($t) { Q{http://saxon.sf.net/}map-untyped-contains($t(2), xs:untypedAtomic($t(1))) }), " +
                "Q{http://saxon.sf.net/}map-untyped-contains(map{2:1}, 2.0), Q{http://saxon.sf.net/}map-untyped-contains(map{2:1}, '2')"));
            Assert.Equal("FORG0001", Err("Q{http://saxon.sf.net/}map-untyped-contains(map{2:1}, xs:untypedAtomic('b'))"));
            // the licensed vendor functions are not in this edition's set
            Assert.Equal("XPST0017", Err("Q{http://saxon.sf.net/}evaluate('1')"));
        }
    }
}
