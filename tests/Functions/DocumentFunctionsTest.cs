using System.Collections.Generic;
using Saxon.Hej;
using Saxon.Hej.lib;
using Saxon.Hej.trans;
using Xunit;
using static Saxon.Tests.Functions.NodeFunctionsTest;

namespace Saxon.Tests.Functions
{
    public class DocumentFunctionsTest
    {
        [Fact]
        public void ParseXmlAndFragmentsRoundTripThroughSerialize()
        {
            // A document from parse-xml has no document URI, so the value after the comma is
            // empty.
            Assert.Equal("<a x=\"1\"><!--c--><b/>t&amp;</a>,", X("for $d in parse-xml('<a x=\"1\"><!--c--><b/>t&amp;</a>') return (serialize($d), string(document-uri($d)))"));
            Assert.Equal("FODC0006", Code("parse-xml('<a>')"));
            // Two top-level elements do not make a well-formed document, though a fragment may
            // hold them.
            Assert.Equal("FODC0006", Code("parse-xml('<a/><b/>')"));
            // A fragment may begin with a text declaration giving version and encoding; an empty
            // string gives a document with no children.
            Assert.Equal("<a/>text<b/>,false", X("serialize(parse-xml-fragment(\"<?xml version='1.0' encoding='utf-8'?><a/>text<b/>\")), has-children(parse-xml-fragment(''))"));
            // standalone is not allowed in a fragment's text declaration.
            Assert.Equal("FODC0006", Code("parse-xml-fragment(\"<?xml version='1.0' standalone='yes'?><a/>\")"));
            Assert.Equal("FODC0006", Code("parse-xml-fragment('<a>')"));
        }

        [Fact]
        public void SerializeNormalizesSequencesAndTakesParameters()
        {
            string mixed = "(1, '2', parse-xml(\"<a x='1'>abc</a>\")/a, 'x', ['y', 'z'])";
            // Adjacent atomic values get a space between them, but not next to a node; the array
            // is flattened to y and z.
            Assert.Equal("1 2<a x=\"1\">abc</a>x y z", X($"serialize({mixed})"));
            // A given separator goes between every pair of items, nodes included.
            Assert.Equal("1|2|<a x=\"1\">abc</a>|x|y|z", X($"serialize({mixed}, map {{ 'item-separator': '|' }})"));
            // The text method writes only the element's string value.
            Assert.Equal("1 2abcx y z", X($"serialize({mixed}, map {{ 'method': 'text' }})"));
            string a = "parse-xml(\"<a x='1'>abc</a>\")/a";
            // Unknown parameter keys are ignored.
            Assert.StartsWith("<?xml", X($"serialize({a}, map {{ 'omit-xml-declaration': false(), 'unknown': 'ignored' }})"));
            // Only character data is mapped; the element name a is left as it is.
            Assert.Equal("<a x=\"1\">Abc</a>", X($"serialize({a}, map {{ 'use-character-maps': map {{ 'a': 'A' }} }})"));
            Assert.Equal("abc", X($"serialize({a}, parse-xml(\"<output:serialization-parameters xmlns:output='http://www.w3.org/2010/xslt-xquery-serialization'><output:method value='text'/></output:serialization-parameters>\")/*)"));
            Assert.Equal("", X("serialize(())"));
            // An attribute node cannot be serialized on its own.
            Assert.Equal("SENR0001", Code($"serialize({a}/@x)"));
            // A string is neither a map nor a parameters element, and indent needs a boolean, so
            // both are type errors.
            Assert.Equal("XPTY0004", Code($"serialize({a}, 'text')"));
            Assert.Equal("XPTY0004", Code($"serialize({a}, map {{ 'indent': 'yes' }})"));
        }

        [Fact]
        public void DeepEqualFollowsTheXPath31Rules()
        {
            string d1 = "parse-xml(\"<a x='1' y='2'><!--c-->t<b/><?p?></a>\")", d2 = "parse-xml(\"<a y='2' x='1'>t<b/></a>\")", d3 = "parse-xml(\"<a y='2' x='1'>T<b/></a>\")";
            // d1 differs from d2 only in attribute order, a comment and a processing instruction,
            // none of which count; the last call ignores case through the collation.
            Assert.Equal("true,false,true", X($"deep-equal({d1}, {d2}), deep-equal({d2}, {d3}), deep-equal({d2}, {d3}, 'http://saxon.sf.net/collation?lang=en;ignore-case=yes')"));
            // 1 equals 1.0, NaN equals NaN and untypedAtomic a equals a; a string never equals a
            // number, lengths must match, and a string is not a text node.
            Assert.Equal("true,false,false,false", X($"deep-equal((1, xs:double('NaN'), 'a'), (1.0, xs:double('NaN'), xs:untypedAtomic('a'))), deep-equal('1', 1), deep-equal('a', ('a', 'a')), deep-equal('t', {d2}/a/text())"));
            Assert.Equal("true,false", X("deep-equal(map { 'k': ['v'] }, map { 'k': ['v'] }), deep-equal(map { 'k': ['v'] }, map { 'k': ['w'] })"));
            // Function items cannot be compared.
            Assert.Equal("FOTY0015", Code("deep-equal(name#1, 'x')"));
            // An unknown collation URI is FOCH0002.
            Assert.Equal("FOCH0002", Code("deep-equal('a', 'a', 'http://example.com/no-collation')"));
        }

        private class Recorder : Logger
        {
            public readonly List<string> lines = new List<string>();

            public override void println(string message, int severity) => lines.Add(message);
        }

        [Fact]
        public void ErrorRaisesItsCodeAndTraceReportsItsInput()
        {
            // With no code, or an empty one, the error is FOER0000.
            Assert.Equal("FOER0000", Code("error()"));
            Assert.Equal("FOER0000", Code("error((), 'why')"));
            XPathException e = Assert.ThrowsAny<XPathException>(() => X("error(QName('urn:e', 'e:bad'), 'why', 42)"));
            // Code, description and error object all come back through the exception.
            Assert.Equal("Q{urn:e}bad|why|42", e.getErrorCodeQName().getEQName() + "|" + e.Message + "|" + e.getErrorObject().head().getStringValue());

            Controller controller = new Controller(Config);
            Recorder log = new Recorder();
            controller.setTraceFunctionDestination(log);
            // trace returns its input unchanged and logs each item under the label; an empty input
            // is logged once, under trace.
            Assert.Equal("a,1", X("trace(('a', 1), 'lbl'), trace(())", null, controller));
            Assert.Equal(new[] { "lbl: \"a\"", "lbl: \"1\"", "trace: empty sequence" }, log.lines);
        }
    }
}
