using System.Linq;
using Saxon.Hej;
using Saxon.Hej.sxpath;
using Saxon.Hej.trans;
using Xunit;

namespace Saxon.Tests.Type
{
    public class CoercionPlanTest
    {
        private static readonly Configuration Config = new Configuration();

        private static string X(string xpath)
        {
            XPathEvaluator xpe = new XPathEvaluator(Config);
            XPathExpression exp = xpe.createExpression(xpath);
            return string.Join("|", exp.evaluate(exp.createDynamicContext(null)).Select(i => i.getStringValue()));
        }

        private static string Err(string xpath) =>
            Assert.ThrowsAny<XPathException>(() => X(xpath)).getErrorCodeQName().getLocalPart();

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
