using System;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.serialize;
using Saxon.Hej.trans;
using Saxon.Hej.tree.tiny;
using Xunit;
using static Saxon.Tests.Serialize.XMLEmitterTest;

namespace Saxon.Tests.Serialize
{
    public class SerializationParamsHandlerTest
    {
        /// <summary>
        /// Parameter elements are recognised only in this namespace.
        /// </summary>
        private static readonly NamespaceUri OUT = NamespaceUri.of(SerializationParamsHandler.NAMESPACE);

        private static NodeInfo document(Action<Receiver> body)
        {
            TinyBuilder b = new TinyBuilder(new Configuration().makePipelineConfiguration());
            b.open();
            b.startDocument(0);
            start(b, new FingerprintedQName("o", OUT, "serialization-parameters"), NamespaceMap.of("o", OUT).put("a", A));
            body(b);
            b.endElement();
            b.endDocument();
            b.close();
            return b.getCurrentRoot();
        }

        private static void param(Receiver r, string name, params string[] atts)
        {
            start(r, new FingerprintedQName("o", OUT, name), NamespaceMap.of("o", OUT).put("a", A), atts);
            r.endElement();
        }

        [Fact]
        public void ReadsParametersAndCharacterMapsFromAParameterDocument()
        {
            SerializationParamsHandler h = new SerializationParamsHandler();
            h.setSerializationParams(document(r =>
            {
                param(r, "method", "value", "xml");
                param(r, "cdata-section-elements", "value", "a:x y");
                start(r, new FingerprintedQName("o", OUT, "use-character-maps"), NamespaceMap.of("o", OUT));
                // character-map entries nest inside use-character-maps. The map-string is output
                // verbatim, which is why the check below expects <S/> unescaped.
                param(r, "character-map", "character", "\u00A7", "map-string", "<S/>");
                r.endElement();
                param(r, "omit-xml-declaration", "value", "yes");
            }));
            SerializationProperties props = h.getSerializationProperties();
            Assert.Equal("{http://a}x y", props.getProperty("cdata-section-elements"));
            Assert.Equal("<a><S/></a>", serialize("", r => { start(r, "a"); text(r, "\u00A7"); r.endElement(); }, props));

            string code(Action<Receiver> body) =>
                Assert.Throws<XPathException>(() => new SerializationParamsHandler().setSerializationParams(document(body))).getErrorCodeQName().getLocalPart();
            // An unknown parameter and a parameter without a value both give SEPM0017. Repeating a
            // parameter gives SEPM0019.
            Assert.Equal("SEPM0017", code(r => param(r, "colour", "value", "red")));
            Assert.Equal("SEPM0017", code(r => param(r, "indent")));
            Assert.Equal("SEPM0019", code(r => { param(r, "indent", "value", "yes"); param(r, "indent", "value", "no"); }));
        }
    }
}
