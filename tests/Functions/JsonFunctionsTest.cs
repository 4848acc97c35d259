using System.IO;
using System.Linq;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.functions.registry;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.tree.tiny;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Xunit;
using static Saxon.Tests.Functions.HigherOrderFunctionsTest;

namespace Saxon.Tests.Functions
{
    public class JsonFunctionsTest
    {
        private static Sequence Fn(string name, params Sequence[] args) => Call(XPath31FunctionSet.getInstance(), name, args);

        private static Sequence Options(params object[] nameValues)
        {
            MapItem map = new EmptyMap(31);
            for (int i = 0; i < nameValues.Length; i += 2)
            {
                map = map.put(new StringValue((string)nameValues[i]), Seq(nameValues[i + 1]).materialize());
            }
            return map;
        }

        private static string Parse(string json, params object[] options) =>
            Text(Fn("parse-json", Seq(json), Options(options)));

        /// <summary>An element as name{attr=value ...}(children), text as it is.</summary>
        private static string Xml(NodeInfo n) => n.getNodeKind() == Saxon.Hej.type.Type.TEXT ? n.getStringValue()
            : (n.getNodeKind() == Saxon.Hej.type.Type.ELEMENT ? n.getLocalPart() : "")
              + string.Concat(Items(n.iterateAttributeAxis(null)).Select(a => "{" + ((NodeInfo)a).getLocalPart() + "=" + a.getStringValue() + "}"))
              + "(" + string.Concat(Items(n.iterateChildAxis(null)).Select(c => Xml((NodeInfo)c))) + ")";

        private static System.Collections.Generic.IEnumerable<Item> Items(SequenceIterator iter)
        {
            for (Item i; (i = iter.next()) != null;)
            {
                yield return i;
            }
        }

        private static NodeInfo Doc(string xml)
        {
            TinyBuilder builder = new TinyBuilder(new Configuration().makePipelineConfiguration());
            Sender.send(new StreamSource(new StringReader(xml), "file:///j.xml"), builder, null);
            return builder.getCurrentRoot();
        }

        [Fact]
        public void ParseJsonBuildsMapsArraysDoublesAndHonoursOptions()
        {
            Sequence v = Fn("parse-json", Seq("\uFEFF {\"a\": [1, true, null, \"x\\u00e9\"], \"b\": {\"c\": -1.5e2}} "));
            Assert.Equal("map{a:[1,true,(),xé],b:map{c:-150}}", Text(v));
            Assert.IsType<DoubleValue>(((MapItem)v).get(new StringValue("b")).head() is MapItem m ? m.get(new StringValue("c")) : null);
            Assert.Equal("", Text(Fn("parse-json", Seq("null"))));
            Assert.Equal("map{a:1}", Parse("{\"a\":1,\"a\":2}"));
            Assert.Equal("map{a:2}", Parse("{\"a\":1,\"a\":2}", "duplicates", "use-last"));
            Assert.Equal("FOJS0003", Code(() => Parse("{\"a\":1,\"\\u0061\":2}", "duplicates", "reject")));
            Assert.Equal("1", Parse("01", "liberal", BooleanValue.TRUE));
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "[1, {\"a\":1, \"a\":2}]");
            Assert.Equal("[1,map{a:2}]", Text(Fn("json-doc", Seq(new System.Uri(path).AbsoluteUri), Options("duplicates", "use-last"))));
            Assert.Equal("FOUT1170", Code(() => Fn("json-doc", Seq(new System.Uri(path + ".none").AbsoluteUri))));
            foreach (string bad in new[] { "", "{\"a\":1,}", "[1 2]", "01", "\"\\x\"", "tru", "{\"a\"}", "\"abc", "1 2", "{a:1}", "\"a\tb\"" })
            {
                Assert.Equal("FOJS0001", Code(() => Parse(bad)));
            }
            // Escapes: decoded by default, a character not allowed in XML becoming U+FFFD or the fallback's result;
            // with escape, special characters stay (or become) escapes and others are decoded.
            string text = "\"a\\\\b\\n\\u0000\\/\\uD83D\\uDE00\"";
            Assert.Equal("a\\b\n\uFFFD/\U0001F600", Parse(text));
            Assert.Equal("a\\\\b\\n\\u0000/\U0001F600", Parse(text, "escape", BooleanValue.TRUE));
            FunctionItemType fallbackType = new SpecificFunctionType(new[] { SequenceType.SINGLE_STRING, SequenceType.SINGLE_STRING });
            Sequence fallback = new Saxon.Hej.functions.CallableFunction((c, a) => Seq("[" + a[0].head().getStringValue() + "]"), fallbackType);
            Assert.Equal("a\\b\n[\\u0000]/\U0001F600", Parse(text, "fallback", fallback));
            Assert.Equal("FOJS0005", Code(() => Parse(text, "fallback", fallback, "escape", BooleanValue.TRUE)));
            Assert.Equal("FOJS0005", Code(() => Parse(text, "duplicates", "retain")));
            Assert.Equal("XPTY0004", Code(() => Parse(text, "escape", "yes")));
        }

        [Fact]
        public void JsonToXmlWritesTheFnRepresentation()
        {
            string json = "{\"a\":[1.50,\"x\\\\y\"],\"a\":null,\"k\\/\":false}";
            Assert.Equal("(map(array{key=a}(number(1.50)string(x\\y))null{key=a}()boolean{key=k/}(false)))", Xml((NodeInfo)Fn("json-to-xml", Seq(json))));
            Assert.Equal("(map(array{key=a}(number(1.50)string{escaped=true}(x\\\\y))boolean{key=k/}(false)))",
                Xml((NodeInfo)Fn("json-to-xml", Seq(json), Options("escape", BooleanValue.TRUE, "duplicates", "use-first"))));
            Assert.Equal("FOJS0004", Code(() => Fn("json-to-xml", Seq(json), Options("validate", BooleanValue.TRUE))));
            Assert.Equal("FOJS0005", Code(() => Fn("json-to-xml", Seq(json), Options("duplicates", "use-last"))));
            Assert.Equal("FOJS0001", Code(() => Fn("json-to-xml", Seq("[1,]"))));
        }

        [Fact]
        public void XmlToJsonWritesJsonTextAndRejectsOtherMarkup()
        {
            string Json(string xml, bool indent = false) =>
                Text(Fn("xml-to-json", Doc(xml), Options("indent", BooleanValue.get(indent))));
            const string NS = " xmlns='http://www.w3.org/2005/xpath-functions'";
            Assert.Equal("{\"a\":[1.5,\"x\\\\y\",true,null],\"k\\/\":{}}",
                Text(Fn("xml-to-json", Fn("json-to-xml", Seq("{\"a\":[1.50,\"x\\\\y\",true,null],\"k/\":{}}")))));
            Assert.Equal("[\"a\\nb\\\"c\\/\",\"\\u007F\\t\",1.0E20,false]",
                Json("<array" + NS + "><string escaped='1'>a\\nb\"c/</string><string>&#127;&#9;</string><number> 1e20 </number><boolean>0</boolean></array>"));
            Assert.Equal("{\n  \"a\" : [\n    1\n  ]\n}", Json("<map" + NS + "><array key='a'><number>1</number></array></map>", true));
            Assert.Equal("FOJS0007", Code(() => Json("<string escaped='true'" + NS + ">a\\qb</string>")));
            Assert.Equal("FOJS0006", Code(() => Fn("xml-to-json", Fn("json-to-xml", Seq("{\"a\":1,\"a\":2}")))));
            foreach (string bad in new[] { "<foo/>", "<map" + NS + "><string>x</string></map>", "<array" + NS + ">x</array>",
                "<number" + NS + ">one</number>", "<number" + NS + ">INF</number>", "<string a='1'" + NS + "/>", "<null" + NS + ">x</null>",
                "<array" + NS + "><string key='k'/></array>", "<boolean" + NS + ">yes</boolean>", "<string" + NS + "><string/></string>" })
            {
                Assert.Equal("FOJS0006", Code(() => Json(bad)));
            }
        }
    }
}
