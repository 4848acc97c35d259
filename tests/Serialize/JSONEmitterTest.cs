using System.IO;
using Saxon.Eej.ee.trans;
using Saxon.Ejava.util;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr.parser;
using Saxon.Hej.serialize;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Xunit;
using static Saxon.Tests.Serialize.XMLEmitterTest;

namespace Saxon.Tests.Serialize
{
    public class JSONEmitterTest
    {
        [Fact]
        public void WritesAnExpressionTreeAsJsonWithEscapedStrings()
        {
            PipelineConfiguration pipe = new Configuration().makePipelineConfiguration();
            StringWriter sw = new StringWriter();
            Properties props = new Properties();
            props.setProperty("encoding", "US-ASCII");
            ExpressionPresenterToJson p = new ExpressionPresenterToJson(new JSONEmitter(pipe, new UnicodeWriterToWriter(sw), props), pipe);
            p.startDocument(0);
            start(p, "package", "v", "a/\"b\\\n\u00E9\u0001");
            start(p, "e");
            p.endElement();
            start(p, "f");
            // A processing instruction becomes a key and value in its parent's object.
            p.processingInstruction("k", StringView.of("x"), Loc.NONE, 0);
            p.endElement();
            p.endElement();
            p.endDocument();
            p.close();
            Assert.Equal("{\"N\":\"package\",\"v\":\"a\\/\\\"b\\\\\\n\\u00E9\\u0001\",\"C\":[{\"N\":\"e\"},{\"N\":\"f\",\"k\":\"x\"}]}", sw.ToString());

            StringWriter sw2 = new StringWriter();
            // This affects only the new emitter; the first output is already complete.
            props.setProperty("indent", "yes");
            JSONEmitter j = new JSONEmitter(pipe, new UnicodeWriterToWriter(sw2), props);
            j.startMap(false);
            j.writeKey(StringView.of("a"));
            j.startArray(true);
            j.writeAtomicValue(new Int64Value(1));
            j.writeAtomicValue(BooleanValue.TRUE);
            j.endArray();
            j.writeKey(StringView.of("b"));
            j.startMap(false);
            j.endMap();
            j.endMap();
            // The array opened with true stays on one line under indent=yes.
            Assert.Equal("{\n  \"a\" : [1,true],\n  \"b\" : {}\n}", sw2.ToString());
            // NaN has no JSON form.
            Assert.Equal("SERE0020", Assert.Throws<XPathException>(() => j.writeAtomicValue(DoubleValue.NaN)).getErrorCodeQName().getLocalPart());
        }
    }
}
