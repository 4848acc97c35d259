using Xunit;
using static Saxon.Tests.Functions.XPathFn;

namespace Saxon.Tests.Functions
{
    /// <summary>The saxon: functions that the base configuration offers, and behind the licence check those of the licensed editions.</summary>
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

        [Fact]
        public void EvaluateParseAndSerialize()
        {
            // refused at the gate through the configuration's own library
            Assert.Contains("A license is needed to use saxon:evaluate#1", Assert.Throws<Saxon.Hej.trans.LicenseException>(() => Behind.X("saxon:evaluate('1')")).Message);
            Assert.Equal("42|ab|5|x|http://x/y.xml|true", Behind.X("saxon:evaluate('$p1 * 2', 21), saxon:evaluate('$p1 || $p2', 'a', 'b'), " +
                "saxon:eval(saxon:expression('$p1 + 1'), 4), saxon:parse('<a><b>x</b></a>')//b, base-uri(saxon:parse('<a/>', map{'base-uri': 'http://x/y.xml'})), " +
                "saxon:timestamp() instance of xs:dateTimeStamp", true));
            Assert.Equal("<a><b>x</b></a>|x|<a>\n   <b/>\n</a>", Behind.X("saxon:parse('<a><b>x</b></a>')/a ! (saxon:serialize(., 'xml') => substring-after('?>'), saxon:serialize(., 'text')), " +
                "saxon:serialize(saxon:parse('<a><b/></a>')/a, saxon:parse('<xsl:output xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\" indent=\"yes\" omit-xml-declaration=\"yes\"/>')/*)", true));
            Assert.Equal("XPST0003", Behind.Err("saxon:evaluate('1 +')", true));
        }

        [Fact]
        public void NodeConstructorsMakeParentlessNodes()
        {
            Assert.Equal("<e a=\"v\">t<!--c--><?pi d?></e>|true|<e>x</e>|q:a=v urn:q|p urn:p|http://saxon.sf.net/ a 1", Behind.X(
                "saxon:new-element('e', (saxon:new-attribute('a', 'v'), saxon:new-text('t'), saxon:new-comment('c'), saxon:new-processing-instruction('pi', 'd'))) ! (serialize(.), empty(..)), " +
                "saxon:new-document(saxon:new-element('e', 'x')) ! serialize(.), saxon:new-attribute(QName('urn:q', 'q:a'), 'v') ! (name() || '=' || . || ' ' || namespace-uri()), " +
                "saxon:new-namespace('p', 'urn:p') ! (name() || ' ' || .), saxon:new-element('saxon:e', ('a', 1)) ! (namespace-uri() || ' ' || .)", true));
            Assert.Equal("FONS0004", Behind.Err("saxon:new-element('q:e', ())", true));
        }
    }
}
