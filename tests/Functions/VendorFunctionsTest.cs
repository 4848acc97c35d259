using System.Linq;
using Saxon.Hej.functions;
using Saxon.Hej.style;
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
            // The untyped key is compared by casting to each map key's type. ' 2.0 ' matches 2,
            // the date string matches the date key, 'b' matches nothing. A typed 2.0 matches 2,
            // but the string '2' does not.
            Assert.Equal("true|true|true|false|true|false", X(
                "for-each((['a', map{'a':1, xs:date('2020-01-01Z'):1}], [' 2.0 ', map{2:1}], ['2020-01-01Z', map{'a':1, xs:date('2020-01-01Z'):1}], ['b', map{'a':1}]), " +
                "  function($t) { Q{http://saxon.sf.net/}map-untyped-contains($t(2), xs:untypedAtomic($t(1))) }), " +
                "Q{http://saxon.sf.net/}map-untyped-contains(map{2:1}, 2.0), Q{http://saxon.sf.net/}map-untyped-contains(map{2:1}, '2')"));
            // Casting 'b' to match the numeric key fails with FORG0001.
            Assert.Equal("FORG0001", Err("Q{http://saxon.sf.net/}map-untyped-contains(map{2:1}, xs:untypedAtomic('b'))"));
            // the licensed vendor functions are not in this edition's set
            Assert.Equal("XPST0017", Err("Q{http://saxon.sf.net/}evaluate('1')"));
        }

        [Fact]
        public void EvaluateParseAndSerialize()
        {
            // refused at the gate through the configuration's own library
            Assert.Contains("A license is needed to use saxon:evaluate#1", Assert.Throws<Saxon.Hej.trans.LicenseException>(() => Behind.X("saxon:evaluate('1')")).Message);
            // Extra arguments bind to $p1, $p2 and so on, in order.
            Assert.Equal("42|ab|5|x|http://x/y.xml|true", Behind.X("saxon:evaluate('$p1 * 2', 21), saxon:evaluate('$p1 || $p2', 'a', 'b'), " +
                "saxon:eval(saxon:expression('$p1 + 1'), 4), saxon:parse('<a><b>x</b></a>')//b, base-uri(saxon:parse('<a/>', map{'base-uri': 'http://x/y.xml'})), " +
                "saxon:timestamp() instance of xs:dateTimeStamp", true));
            // substring-after drops the XML declaration. Output parameters can come from a parsed
            // xsl:output element, here indenting by three spaces.
            Assert.Equal("<a><b>x</b></a>|x|<a>\n   <b/>\n</a>", Behind.X("saxon:parse('<a><b>x</b></a>')/a ! (saxon:serialize(., 'xml') => substring-after('?>'), saxon:serialize(., 'text')), " +
                "saxon:serialize(saxon:parse('<a><b/></a>')/a, saxon:parse('<xsl:output xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\" indent=\"yes\" omit-xml-declaration=\"yes\"/>')/*)", true));
            // strip-space 'all' removes both whitespace text nodes (1 child left); 'none' keeps
            // them (3).
            Assert.Equal("1|3", Behind.X("for $s in ('all', 'none') return count(saxon:parse('<a> <b/> </a>', map{'strip-space': $s})/a/node())", true));
            Assert.Equal("XPST0003", Behind.Err("saxon:evaluate('1 +')", true));
            // $p2 is never supplied, so it is XPDY0002.
            Assert.Equal("XPDY0002", Behind.Err("saxon:evaluate('$p1 + $p2', 1)", true));
        }

        [Fact]
        public void NodeConstructorsMakeParentlessNodes()
        {
            // The nodes have no parent. A QName argument keeps its prefix. The saxon prefix
            // resolves to its own namespace, and atomic content is space-separated.
            Assert.Equal("<e a=\"v\">t<!--c--><?pi d?></e>|true|<e>x</e>|q:a=v urn:q|p urn:p|http://saxon.sf.net/ a 1", Behind.X(
                "saxon:new-element('e', (saxon:new-attribute('a', 'v'), saxon:new-text('t'), saxon:new-comment('c'), saxon:new-processing-instruction('pi', 'd'))) ! (serialize(.), empty(..)), " +
                "saxon:new-document(saxon:new-element('e', 'x')) ! serialize(.), saxon:new-attribute(QName('urn:q', 'q:a'), 'v') ! (name() || '=' || . || ' ' || namespace-uri()), " +
                "saxon:new-namespace('p', 'urn:p') ! (name() || ' ' || .), saxon:new-element('saxon:e', ('a', 1)) ! (namespace-uri() || ' ' || .)", true));
            // An undeclared prefix in an element name is FONS0004.
            Assert.Equal("FONS0004", Behind.Err("saxon:new-element('q:e', ())", true));
        }

        [Fact]
        public void NodeIdentityNamespacesAndTunnelParameters()
        {
            // no tunnel parameters outside a template: an empty map
            Assert.Equal("0|true|false|p xml", Behind.X("map:size(saxon:tunnel-params()), let $d := parse-xml('<a/>') return (saxon:has-same-nodes(($d, $d/a), ($d, $d/a)), " +
                "saxon:has-same-nodes(($d, $d/a), $d)), string-join(sort(map:keys(saxon:in-scope-namespaces(parse-xml('<a xmlns:p=\"urn:p\"/>')/*))), ' ')", true));
        }

        [Fact]
        public void BinaryAndStringConversions()
        {
            // Hex output is upper-case. é in UTF-8 is the two octets 195 and 169.
            Assert.Equal("01FF|195|169|é|6Q==", Behind.X("saxon:octets-to-hexBinary((1, 255)), saxon:string-to-utf8('é'), " +
                "saxon:base64Binary-to-string(xs:base64Binary('w6k='), 'UTF-8'), saxon:string-to-base64Binary('é', 'iso-8859-1')", true));
            Assert.Contains("Unsupported encoding nosuch", Assert.ThrowsAny<Saxon.Hej.trans.XPathException>(() => Behind.X("saxon:string-to-hexBinary('a', 'nosuch')", true)).Message);
        }

        [Fact]
        public void SplitGroupGenerateAndSearchSequences()
        {
            // items-from and items-until include the first item with $x gt 3; items-after and
            // items-before exclude it. generate-sequence stops at the first empty result. compose
            // applies left to right: (3+1)*2 = 8.
            Assert.Equal("4 5 6|5 6|1 2 3|1 2 3 4|0 2 2 1|1 2|1 2 3 4 5|2|8|AbC", Behind.X("let $p := function($x) { $x gt 3 }, $j := string-join(?, ' ') return (" +
                "$j(saxon:items-from(1 to 6, $p)), $j(saxon:items-after(1 to 6, $p)), $j(saxon:items-before(1 to 6, $p)), $j(saxon:items-until(1 to 6, $p)), " +
                "$j(saxon:group-starting((1, 2, 5, 6, 9), function($x) { $x mod 2 = 1 }) ! array:size(.)), $j(saxon:leading((1, 2, 3, 7), function($x) { $x lt 3 })), " +
                "$j(saxon:generate-sequence(1, function($x, $i) { if ($x lt 5) then $x + 1 else () })), " +
                "saxon:map-search([map{'a': 1}, map{'b': map{'a': 2}}], 'a', function($v) { $v gt 1 })?value, " +
                "saxon:compose((function($x) { $x + 1 }, function($x) { $x * 2 }))(3), saxon:replace-with('abc', '[ac]', upper-case#1))", true));
            // A predicate returning a string instead of a boolean is XPTY0004.
            Assert.Equal("XPTY0004", Behind.Err("saxon:items-from(1, function($x) { 'a' })", true));
        }

        [Fact]
        public void CompileStylesheetAndTransform()
        {
            const string head = "parse-xml('<xsl:stylesheet version=\"3.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\">";
            // Without a parameter map, p keeps its default 0. The map is keyed by QName.
            Assert.Equal("<r n=\"2\">0</r>|<r n=\"0\">v</r>", Behind.X("let $s := saxon:compile-stylesheet(" + head +
                "<xsl:param name=\"p\" select=\"0\"/><xsl:template match=\"/\"><r n=\"{count(//b)}\"><xsl:value-of select=\"$p\"/></r></xsl:template></xsl:stylesheet>')) " +
                "return (saxon:transform($s, parse-xml('<a><b/><b/></a>')), saxon:transform($s, parse-xml('<a/>'), map{QName('', 'p'): 'v'})) ! serialize(.)", true));
            // A syntax error inside a select attribute surfaces as XPST0003.
            Assert.Equal("XPST0003", Behind.Err("saxon:compile-stylesheet(" + head + "<xsl:template match=\"/\"><xsl:value-of select=\"1 +\"/></xsl:template></xsl:stylesheet>'))", true));
        }

        [Fact]
        public void KeyMapViewsARangeKeyBetweenItsBounds()
        {
            // the keys of a stylesheet package compiled behind the check; only saxon:range-key='yes' makes a range key
            StylesheetPackage pack = Saxon.Tests.Licence.Behind.CompilePackage(
                "<xsl:key name='r' match='b' use='@v' saxon:range-key='yes'/><xsl:key name='k' match='b' use='@v'/>").getPackageData();
            // The value c appears twice, so one key maps to two nodes.
            const string doc = "parse-xml('<a><b v=\"a\"/><b v=\"c\"/><b v=\"e\"/><b v=\"c\"/><b v=\"g\"/></a>')";
            // Only keys between 'b' and 'f' are present, so 'a' gives no nodes. Empty bounds
            // return every key in order.
            Assert.Equal("c e|2|0|a c e g", Behind.X("let $m := saxon:key-map('r', " + doc + ", 'b', 'f') return (string-join(map:keys($m), ' '), count($m('c')), " +
                "count($m('a')), string-join(map:keys(saxon:key-map('r', " + doc + ", (), ())), ' '))", true, setup: e => e.setPackageData(pack)));
            Assert.Contains("is not defined as a range key", Assert.ThrowsAny<Saxon.Hej.trans.XPathException>(() =>
                Behind.X("saxon:key-map('k', " + doc + ", (), ())", true, setup: e => e.setPackageData(pack))).Message);
        }

        [Fact]
        public void CompileXPathExportsTheExpressionTree()
        {
            // called, as the stylesheet compiler calls it, from a stylesheet package with the standard functions
            StylesheetPackage pack = new StylesheetPackage(Behind.Config);
            // The package needs the XPath 3.1 function set, or count would not resolve.
            pack.setFunctionLibrary(new FunctionLibraryList());
            pack.getFunctionLibrary().addFunctionLibrary(Behind.Config.getXPathFunctionSet(31));
            Assert.Equal("arithmetic|+|Q{http://www.w3.org/2005/xpath-functions}count|Q{}v|?A", Behind.X("saxon:compile-XPath('count(//x) + $v', map{}, " +
                "map{'v': ('v', 3, 'xs:integer')}) ! (local-name(?expr), ?expr/@op, ?expr/*[1]/@name, ?expr/*[2]/@name, ?type)", true, setup: e => e.setPackageData(pack)));
            // A syntax error and an unknown function both surface as XTDE3160.
            Assert.Equal("XTDE3160|XTDE3160", string.Join("|", new[] { "string(", "Q{urn:f}f()" }.Select(x =>
                Behind.Err("saxon:compile-XPath('" + x + "', map{}, map{})", true, setup: e => e.setPackageData(pack)))));
        }

        [Fact]
        public void ImportedSchemaTypesAndDeclarationsAreNamedInXPath()
        {
            // The schema is imported for the empty namespace.
            System.Action<Saxon.Hej.sxpath.IndependentContext> schema = e => e.getPackageData().setImportedSchema("", Behind.SmallSchema);
            // A parsed but unvalidated element is not a schema-element(n) instance; only the
            // validated copy is.
            Assert.Equal("true|false|true|false|true", Behind.X("('5' cast as small) instance of small, '12' castable as small, " +
                "saxon:validate(parse-xml('<n>5</n>')/n)?node instance of schema-element(n), parse-xml('<n>5</n>')/n instance of schema-element(n), " +
                "saxon:validate(parse-xml('<n>5</n>')/n)?node instance of element(*, small)", true, setup: schema));
            // An element not declared in the imported schema is XPST0008.
            Assert.Equal("XPST0008", Behind.Err("1 instance of schema-element(m)", true, setup: schema));
        }

        [Fact]
        public void SchemaValidateAndTypeWithAnImportedSchema()
        {
            Saxon.Hej.type.Schema schema = Behind.SmallSchema;
            // 50 fails validation and its error path is /n[1]. m is undeclared, so it is also
            // invalid.
            Assert.Equal("n|small|true|true|small|false|/n[1]|false", Behind.X("saxon:schema()('element declarations') ! .('name'), " +
                "saxon:schema('element declaration', QName('', 'n'))('type definition')('name'), " +
                "saxon:validate(parse-xml('<n>5</n>')/n) ! (?valid, data(?node) instance of xs:integer, saxon:type(?node)('name')), " +
                "saxon:validate(parse-xml('<n>50</n>')) ! (?valid, ?errors?path), saxon:validate(parse-xml('<m/>'))?valid", true, setup: e => e.getPackageData().setImportedSchema("", schema)));
            // The 'type' option given as the integer 1 is XPTY0004.
            Assert.Equal("XPTY0004", Behind.Err("saxon:validate(parse-xml('<n/>'), map{'type': 1})", true, setup: e => e.getPackageData().setImportedSchema("", schema)));
        }
    }
}
