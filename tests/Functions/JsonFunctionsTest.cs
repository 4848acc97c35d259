using System.Collections.Generic;
using System.IO;
using System.Linq;
using Saxon.Hej.om;
using Xunit;
using static Saxon.Tests.Functions.HigherOrderFunctionsTest;

namespace Saxon.Tests.Functions
{
    public class JsonFunctionsTest
    {
        private const string NS = " xmlns=\"http://www.w3.org/2005/xpath-functions\"";

        /// <summary>An element as name{attr=value...}(children) if it is in the fn: namespace, text as it is.</summary>
        private static string Xml(NodeInfo n) => n.getNodeKind() == Saxon.Hej.type.Type.TEXT ? n.getStringValue()
            : (n.getNodeKind() == Saxon.Hej.type.Type.ELEMENT ? (n.getURI() == "http://www.w3.org/2005/xpath-functions" ? n.getLocalPart() : "?") : "")
              + string.Concat(All(n.iterateAttributeAxis(null)).Select(a => "{" + ((NodeInfo)a).getLocalPart() + "=" + a.getStringValue() + "}"))
              + "(" + string.Concat(All(n.iterateChildAxis(null)).Select(c => Xml((NodeInfo)c))) + ")";

        /// <summary>
        /// Reads the iterator until next() returns null.
        /// </summary>
        private static IEnumerable<Item> All(SequenceIterator iter)
        {
            for (Item i; (i = iter.next()) != null;)
            {
                yield return i;
            }
        }

        [Fact]
        public void ParseJsonBuildsMapsArraysDoublesAndHonoursOptions()
        {
            // -1.5e2 becomes the xs:double -150, and null becomes an empty array member, shown as
            // "()".
            Assert.Equal("map{a:[1,true,(),xé],b:map{c:-150}},true", Eval(@"let $v := parse-json(' {""a"": [1, true, null, ""x\u00e9""], ""b"": {""c"": -1.5e2}} ')"
                + " return ($v, $v?b?c instance of xs:double)"));
            Assert.Equal("0", Eval("count(parse-json('null'))"));
            // Without options, the first of two duplicate keys wins.
            Assert.Equal("1", Eval(@"parse-json('{""a"":1,""a"":2}')?a"));
            Assert.Equal("2", Eval(@"parse-json('{""a"":1,""a"":2}', map{'duplicates': 'use-last'})?a"));
            Assert.Equal("FOJS0003", Code(@"parse-json('{""a"":1,""\u0061"":2}', map{'duplicates': 'reject'})"));
            Assert.Equal("1", Eval("parse-json('01', map{'liberal': true()})"));
            // The last input holds a raw tab inside a JSON string, which is not allowed unescaped.
            // An empty input is also a syntax error.
            foreach (string bad in new[] { "", @"{""a"":1,}", "[1 2]", "01", @"""\x""", "tru", @"{""a""}", @"""abc", "1 2", "{a:1}", "\"a\tb\"" })
            {
                Assert.Equal("FOJS0001", Code("parse-json('" + bad + "')"));
            }
            // Escapes are decoded, a character not allowed in XML becoming U+FFFD or the fallback's result;
            // with escape, special characters stay (or become) escapes and others are decoded.
            const string text = @"'""a\\b\n\u0000\/\uD83D\uDE00""'";
            Assert.Equal("a\\b\n\uFFFD/\U0001F600", Eval("parse-json(" + text + ")"));
            Assert.Equal(@"a\\b\n\u0000/" + "\U0001F600", Eval("parse-json(" + text + ", map{'escape': true()})"));
            Assert.Equal("a\\b\n<\\u0000>/\U0001F600", Eval("parse-json(" + text + ", map{'fallback': function($s) { '<' || $s || '>' }})"));
            // The fallback and escape options together are rejected, and 'retain' is not a value
            // parse-json accepts.
            Assert.Equal("FOJS0005", Code("parse-json(" + text + ", map{'fallback': function($s) { $s }, 'escape': true()})"));
            Assert.Equal("FOJS0005", Code("parse-json(" + text + ", map{'duplicates': 'retain'})"));
            // An option value of the wrong type is a type error, not an option error.
            Assert.Equal("XPTY0004", Code("parse-json(" + text + ", map{'escape': 'yes'})"));
        }

        [Fact]
        public void JsonDocReadsAndParsesAResource()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, @"[1, {""a"":1, ""a"":2}]");
            // The absolute file: URI lets json-doc resolve the path without a base URI.
            string uri = new System.Uri(path).AbsoluteUri;
            Assert.Equal("[1,map{a:2}]", Eval("json-doc('" + uri + "', map{'duplicates': 'use-last'})"));
            Assert.Equal("FOUT1170", Code("json-doc('" + uri + ".none')"));
        }

        [Fact]
        public void JsonToXmlWritesTheFnRepresentation()
        {
            const string json = @"'{""a"":[1.50,""x\\y""],""a"":null,""k\/"":false}'";
            string Show(string options) => Xml((NodeInfo)Items("json-to-xml(" + json + options + ")")[0]);
            // By default json-to-xml keeps both "a" entries, keeps the number's lexical form 1.50,
            // and decodes \/ in the key.
            Assert.Equal(@"(map(array{key=a}(number(1.50)string(x\y))null{key=a}()boolean{key=k/}(false)))", Show(""));
            // 'use-first' drops the second "a". The string keeping its escapes is marked
            // escaped=true.
            Assert.Equal(@"(map(array{key=a}(number(1.50)string{escaped=true}(x\\y))boolean{key=k/}(false)))",
                Show(", map{'escape': true(), 'duplicates': 'use-first'}"));
            // Validation is not available here, which raises FOJS0004.
            Assert.Equal("FOJS0004", Code("json-to-xml(" + json + ", map{'validate': true()})"));
            // json-to-xml rejects 'use-last'.
            Assert.Equal("FOJS0005", Code("json-to-xml(" + json + ", map{'duplicates': 'use-last'})"));
            Assert.Equal("FOJS0001", Code("json-to-xml('[1,]')"));
        }

        [Fact]
        public void XmlToJsonWritesJsonTextAndRejectsOtherMarkup()
        {
            string Json(string xml, bool indent = false) => Eval("xml-to-json(parse-xml('" + xml + "'), map{'indent': " + (indent ? "true()" : "false()") + "})");
            // On output, 1.50 becomes 1.5 and "/" in a key is written as "\/".
            Assert.Equal(@"{""a"":[1.5,""x\\y"",true,null],""k\/"":{}}", Eval(@"xml-to-json(json-to-xml('{""a"":[1.50,""x\\y"",true,null],""k/"":{}}'))"));
            // With escaped="1", \n stays an escape while the raw quote and slash get escaped. DEL
            // and tab are escaped too. The trimmed number is written as 1.0E20, and boolean 0
            // becomes false.
            Assert.Equal(@"[""a\nb\""c\/"",""\u007F\t"",1.0E20,false]",
                Json("<array" + NS + @"><string escaped=""1"">a\nb""c/</string><string>&#127;&#9;</string><number> 1e20 </number><boolean>0</boolean></array>"));
            // Indentation uses two spaces per level and " : " after a key.
            Assert.Equal("{\n  \"a\" : [\n    1\n  ]\n}", Json("<map" + NS + "><array key=\"a\"><number>1</number></array></map>", true));
            // \q is not a valid JSON escape in a string marked escaped.
            Assert.Equal("FOJS0007", Code("xml-to-json(parse-xml('<string escaped=\"true\"" + NS + @">a\qb</string>'))"));
            // json-to-xml keeps both "a" entries by default, and xml-to-json rejects the duplicate
            // key.
            Assert.Equal("FOJS0006", Code(@"xml-to-json(json-to-xml('{""a"":1,""a"":2}'))"));
            foreach (string bad in new[] { "<foo/>", "<map" + NS + "><string>x</string></map>", "<array" + NS + ">x</array>",
                "<number" + NS + ">one</number>", "<number" + NS + ">INF</number>", "<string a=\"1\"" + NS + "/>", "<null" + NS + ">x</null>",
                "<array" + NS + "><string key=\"k\"/></array>", "<boolean" + NS + ">yes</boolean>", "<string" + NS + "><string/></string>" })
            {
                Assert.Equal("FOJS0006", Code("xml-to-json(parse-xml('" + bad + "'))"));
            }
        }
    }
}
