using System.Collections.Generic;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.functions.registry;
using Saxon.Hej.lib;
using Saxon.Hej.ma.arrays;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Xunit;
using static Saxon.Tests.Functions.NodeFunctionsTest;

namespace Saxon.Tests.Functions
{
    public class DocumentFunctionsTest
    {
        private static readonly XPathContext C = Focus(null);

        private static StringValue S(string s) => new StringValue(s);

        private static Sequence Seq(params Item[] items) => SequenceExtent.makeSequenceExtent(new List<Item>(items));

        private static Item FirstChild(Sequence doc) => ((NodeInfo)doc.head()).iterateChildAxis(null).next();

        private static Sequence Call(string name, params Sequence[] args) => XPath31FunctionSet.getInstance().makeFunction(name, args.Length).call(C, args);

        private static MapItem Map(params (string, GroundedValue)[] entries)
        {
            GeneralMapBuilder b = new GeneralMapBuilder(31);
            foreach ((string k, GroundedValue v) in entries)
            {
                b.put(S(k), v);
            }
            return b.getCompletedMap();
        }

        [Fact]
        public void ParseXmlAndFragmentsRoundTripThroughSerialize()
        {
            Sequence doc = Call("parse-xml", S("<a x='1'><!--c--><b/>t&amp;</a>"));
            Assert.Equal("<a x=\"1\"><!--c--><b/>t&amp;</a>", Fn(C, "serialize", doc));
            Assert.Equal("", Fn(C, "document-uri", doc));
            Assert.Equal("FODC0006", ErrorCode(() => Call("parse-xml", S("<a>"))));
            Assert.Equal("FODC0006", ErrorCode(() => Call("parse-xml", S("<a/><b/>"))));
            Assert.Equal("<a/>text<b/>", Fn(C, "serialize", Call("parse-xml-fragment", S("<?xml version='1.0' encoding='utf-8'?><a/>text<b/>"))));
            Assert.Equal("false", Fn(C, "has-children", Call("parse-xml-fragment", S(""))));
            Assert.Equal("FODC0006", ErrorCode(() => Call("parse-xml-fragment", S("<?xml version='1.0' standalone='yes'?><a/>"))));
            Assert.Equal("FODC0006", ErrorCode(() => Call("parse-xml-fragment", S("<a>"))));
        }

        [Fact]
        public void SerializeNormalizesSequencesAndTakesParameters()
        {
            NodeInfo a = (NodeInfo)FirstChild(Call("parse-xml", S("<a x='1'>abc</a>")));
            Sequence mixed = Seq(Int64Value.makeIntegerValue(1), S("2"), a, S("x"), new SimpleArrayItem(new List<GroundedValue> { S("y"), S("z") }));
            Assert.Equal("1 2<a x=\"1\">abc</a>x y z", Fn(C, "serialize", mixed));
            Assert.Equal("1|2|<a x=\"1\">abc</a>|x|y|z", Fn(C, "serialize", mixed, Map(("item-separator", S("|")))));
            Assert.Equal("1 2abcx y z", Fn(C, "serialize", mixed, Map(("method", S("text")))));
            Assert.StartsWith("<?xml", Fn(C, "serialize", a, Map(("omit-xml-declaration", BooleanValue.FALSE), ("unknown", S("ignored")))));
            Assert.Equal("<a x=\"1\">Abc</a>", Fn(C, "serialize", a, Map(("use-character-maps", Map(("a", S("A")))))));
            Sequence paramsDoc = Call("parse-xml", S("<output:serialization-parameters xmlns:output='http://www.w3.org/2010/xslt-xquery-serialization'><output:method value='text'/></output:serialization-parameters>"));
            Assert.Equal("abc", Fn(C, "serialize", a, FirstChild(paramsDoc)));
            Assert.Equal("", Fn(C, "serialize", EmptySequence.getInstance()));

            Assert.Equal("SENR0001", ErrorCode(() => Call("serialize", a.iterateAttributeAxis(null).next())));
            Assert.Equal("XPTY0004", ErrorCode(() => Call("serialize", a, S("text"))));
            Assert.Equal("XPTY0004", ErrorCode(() => Call("serialize", a, Map(("indent", S("yes"))))));
        }

        [Fact]
        public void DeepEqualFollowsTheXPath31Rules()
        {
            Sequence d1 = Call("parse-xml", S("<a x='1' y='2'><!--c-->t<b/><?p?></a>"));
            Sequence d2 = Call("parse-xml", S("<a y='2' x='1'>t<b/></a>"));
            Sequence d3 = Call("parse-xml", S("<a y='2' x='1'>T<b/></a>"));
            string caseBlind = "http://saxon.sf.net/collation?lang=en;ignore-case=yes";
            Assert.Equal("true,false,true", Fn(C, "deep-equal", d1, d2) + "," + Fn(C, "deep-equal", d2, d3) + "," + Fn(C, "deep-equal", d2, d3, S(caseBlind)));
            Assert.Equal("true", Fn(C, "deep-equal", Seq(Int64Value.makeIntegerValue(1), DoubleValue.NaN, S("a")), Seq(new DoubleValue(1.0), DoubleValue.NaN, new UntypedAtomicValue(S("a").getUnicodeStringValue()))));
            Assert.Equal("false,false,false", Fn(C, "deep-equal", S("1"), Int64Value.makeIntegerValue(1)) + "," + Fn(C, "deep-equal", S("a"), Seq(S("a"), S("a")))
                + "," + Fn(C, "deep-equal", S("t"), FirstChild(d2)));
            MapItem m1 = Map(("k", new SimpleArrayItem(new List<GroundedValue> { S("v") }))), m2 = Map(("k", new SimpleArrayItem(new List<GroundedValue> { S("w") })));
            Assert.Equal("true,false", Fn(C, "deep-equal", m1, Map(("k", new SimpleArrayItem(new List<GroundedValue> { S("v") })))) + "," + Fn(C, "deep-equal", m1, m2));
            Assert.Equal("FOTY0015", ErrorCode(() => Call("deep-equal", XPath31FunctionSet.getInstance().makeFunction("name", 1), S("x"))));
            Assert.Equal("FOCH0002", ErrorCode(() => Call("deep-equal", S("a"), S("a"), S("http://example.com/no-collation"))));
        }

        private class Recorder : Logger
        {
            public readonly List<string> lines = new List<string>();

            public override void println(string message, int severity) => lines.Add(message);
        }

        [Fact]
        public void ErrorRaisesItsCodeAndTraceReportsItsInput()
        {
            Assert.Equal("FOER0000", ErrorCode(() => Call("error")));
            Assert.Equal("FOER0000", ErrorCode(() => Call("error", EmptySequence.getInstance(), S("why"))));
            XPathException e = Assert.Throws<XPathException>(() => Call("error", new QNameValue("e", NamespaceUri.of("urn:e"), "bad"), S("why"), Int64Value.makeIntegerValue(42)));
            Assert.Equal("Q{urn:e}bad|why|42", e.getErrorCodeQName().getEQName() + "|" + e.Message + "|" + e.getErrorObject().head().getStringValue());

            Controller controller = new Controller(Config);
            Recorder log = new Recorder();
            controller.setTraceFunctionDestination(log);
            XPathContext c = controller.newXPathContext();
            Assert.Equal("a,1", Fn(c, "trace", Seq(S("a"), Int64Value.makeIntegerValue(1)), S("lbl")));
            Assert.Equal("", Fn(c, "trace", EmptySequence.getInstance()));
            Assert.Equal(new[] { "lbl: \"a\"", "lbl: \"1\"", "trace: empty sequence" }, log.lines);
        }
    }
}
