using System.Linq;
using Saxon.Eej.functions.qt4;
using Saxon.Hej;
using Saxon.Hej.functions;
using Saxon.Hej.functions.registry;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.pattern.qname;
using Saxon.Hej.sxpath;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.type.gnode;
using Xunit;

namespace Saxon.Tests.Functions
{
    /// <summary>fn:parse-html and fn:hash, registered as the XPath 4.0 function set registers them.</summary>
    public class ParseHtmlAndHashTest
    {
        private class Set : BuiltInFunctionSet
        {
            public Set()
            {
                importFunctionSet(XPath31FunctionSet.getInstance());
                register("parse-html", 1, 2, e => e.populate(() => new ParseHtml(),
                        new DocumentNodeType(new PortableNamedXNodeType(1, new LocalQNameTest("html"))), OPT, 66048)
                    .arg(0, ChoiceItemType.of(BuiltInAtomicType.STRING, BuiltInAtomicType.HEX_BINARY, BuiltInAtomicType.BASE64_BINARY), OPT, null)
                    .arg(1, MapType.ANY_MAP_TYPE, OPT, null).setOptionDetails(HtmlDoc.makeOptionsParameter()));
                register("hash", 1, 3, e => e.populate(() => new HashFn(), BuiltInAtomicType.HEX_BINARY, OPT, 0)
                    .arg(0, LocalUnionType.of(BuiltInAtomicType.STRING, BuiltInAtomicType.HEX_BINARY, BuiltInAtomicType.BASE64_BINARY), OPT, null)
                    .arg(1, BuiltInAtomicType.STRING, OPT, null).arg(2, MapType.ANY_MAP_TYPE, OPT, null).setOptionDetails(HashFn.getOptionDetails()));
            }
        }

        private static string X(string xpath)
        {
            Configuration config = new Configuration();
            IndependentContext env = new IndependentContext(config);
            env.setXPathLanguageLevel(40);
            FunctionLibraryList library = new FunctionLibraryList();
            library.addFunctionLibrary(new Set());
            library.addFunctionLibrary(new ConstructorFunctionLibrary(config));
            env.setFunctionLibrary(library);
            XPathEvaluator xpe = new XPathEvaluator(config);
            xpe.setStaticContext(env);
            XPathExpression exp = xpe.createExpression(xpath);
            return string.Join("|", exp.evaluate(exp.createDynamicContext(null)).Select(i => i.getStringValue()));
        }

        [Fact]
        public void ParseHtmlBuildsAnXhtmlDocument()
        {
            Assert.Equal("a|Hi there|http://www.w3.org/1999/xhtml|http://www.w3.org/2000/svg|x",
                X("parse-html('<p class=a>Hi <b>there</b><svg><circle/></svg>') ! (//*:p/@class, string(//*:p), namespace-uri(*), namespace-uri(//*:circle)), " +
                  "string(parse-html(xs:hexBinary('3C703E783C2F703E'))//*:p)"));
            Assert.Equal("FODC0011", Assert.ThrowsAny<XPathException>(() => X("parse-html('<p>x</q>', map{'fail-on-error': true()})")).getErrorCodeQName().getLocalPart());
        }

        [Fact]
        public void HashWithTheStandardAlgorithms()
        {
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72|A9993E364706816ABA3E25717850C26C9CD0D89D|" +
                "BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD|6437B3AC38465133FFB63B75273A8DB548C558465D79DB03FD359C6CD5BD9D85",
                X("hash('abc', 'md5'), hash('abc', 'sha-1'), hash('abc', 'SHA-256'), hash(xs:hexBinary('616263'), 'blake3')"));
        }
    }
}
