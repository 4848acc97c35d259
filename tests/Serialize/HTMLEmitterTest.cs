using System.IO;
using Saxon.Eej.serialize;
using Saxon.Ejava.util;
using Saxon.Hej;
using Saxon.Hej.expr.parser;
using Saxon.Hej.serialize;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Xunit;
using static Saxon.Tests.Serialize.XMLEmitterTest;

namespace Saxon.Tests.Serialize
{
    public class HTMLEmitterTest
    {
        [Fact]
        public void HtmlMethodWritesVoidElementsBooleanAttributesScriptsAndUris()
        {
            string output = serialize("method=html|indent=no", r =>
            {
                start(r, "html");
                // The HTML method leaves & unescaped before {, and < unescaped in attributes, but
                // escapes the other & and the quote.
                start(r, "body", "onload", "a&b&{c}<\"");
                // br is a void element and gets no end tag. An empty p still gets one.
                start(r, "br");
                r.endElement();
                start(r, "p");
                r.endElement();
                // CHECKED is minimised because its value equals its name, ignoring case. value is
                // not a boolean attribute, so it keeps its value.
                start(r, "input", "checked", "CHECKED", "value", "checked");
                r.endElement();
                // href is a URI attribute: é becomes its UTF-8 bytes %C3%A9, and the space is
                // kept. title is not a URI attribute, so é stays as it is.
                start(r, "a", "href", "x y\u00E9", "title", "\u00E9");
                text(r, "1 < 2 & \u00A0");
                r.endElement();
                // SCRIPT is recognised ignoring case, and its content is written unescaped.
                start(r, "SCRIPT");
                text(r, "if (a < b && c) {}");
                r.endElement();
                // An element in another namespace is written XML-style: self-closed, with its
                // namespace declared.
                start(r, new FingerprintedQName("", A, "svg"), NamespaceMap.of("", A));
                r.endElement();
                // The HTML method closes a processing instruction with > instead of ?>.
                r.processingInstruction("php", StringView.of("x"), Loc.NONE, 0);
                r.endElement();
                r.endElement();
            });
            Assert.Equal("<!DOCTYPE html>\n<html><body onload=\"a&amp;b&{c}<&quot;\"><br><p></p><input checked value=\"checked\">"
                + "<a href=\"x y%C3%A9\" title=\"\u00E9\">1 &lt; 2 &amp; &nbsp;</a><SCRIPT>if (a < b && c) {}</SCRIPT>"
                + "<svg xmlns=\"http://a\"/><?php x></body></html>", output);
            // HTML 4: no doctype unless asked for.
            Assert.Equal("<!DOCTYPE html SYSTEM \"s\">\n<p x=\"&{y}\"></p>", serialize("method=html|html-version=4.01|doctype-system=s|indent=no", r => { start(r, "p", "x", "&{y}"); r.endElement(); }));
        }

        [Fact]
        public void XhtmlMethodClosesEmptyElementsByHtmlRules()
        {
            NamespaceMap ns = NamespaceMap.of("", NamespaceUri.XHTML);
            System.Action<Saxon.Hej.@event.Receiver> body = r =>
            {
                start(r, new FingerprintedQName("", NamespaceUri.XHTML, "html"), ns);
                start(r, new FingerprintedQName("", NamespaceUri.XHTML, "embed"), ns);
                r.endElement();
                start(r, new FingerprintedQName("", NamespaceUri.XHTML, "br"), ns);
                r.endElement();
                start(r, new FingerprintedQName("", NamespaceUri.XHTML, "p"), ns);
                r.endElement();
                start(r, "x");
                r.endElement();
                r.endElement();
            };
            // Without html-version=5, embed is not void here and gets an end tag. br is
            // self-closed with a space. x leaves the XHTML namespace with xmlns="".
            Assert.Equal("<html xmlns=\"http://www.w3.org/1999/xhtml\"><embed></embed><br /><p></p><x xmlns=\"\"/></html>",
                serialize("method=xhtml|omit-xml-declaration=yes", body));
            // Version 5 makes embed void and adds the HTML5 doctype.
            Assert.Equal("<!DOCTYPE html>\n<html xmlns=\"http://www.w3.org/1999/xhtml\"><embed /><br /><p></p><x xmlns=\"\"/></html>",
                serialize("method=xhtml|html-version=5|omit-xml-declaration=yes", body));
        }
    
        [Fact]
        public void CharacterReferencesUseEntityNamesWhereTheyExist()
        {
            string run(XMLEmitter emitter, CharacterReferenceGenerator generator)
            {
                StringWriter sw = new StringWriter();
                emitter.setPipelineConfiguration(new Configuration().makePipelineConfiguration());
                emitter.setUnicodeWriter(new UnicodeWriterToWriter(sw));
                emitter.setOutputProperties(new Properties());
                emitter.setEscapeNonAscii(true);
                emitter.setCharacterReferenceGenerator(generator);
                emitter.open();
                start(emitter, "p");
                // The last character lies outside the BMP and becomes a single reference, not two
                // surrogate references.
                text(emitter, "\u00E9\u03C2\u20AC\u4E00\U0001F600");
                emitter.endElement();
                emitter.close();
                return sw.ToString();
            }
            // Characters with entity names use them. The rest are numeric: 19968 is 0x4E00 and
            // 128512 is 0x1F600.
            Assert.Equal("<p>&eacute;&sigmaf;&euro;&#19968;&#128512;</p>", run(new HTML50Emitter(), HTMLEntityReferenceGenerator.DECIMAL));
            Assert.Equal("<p>&eacute;&sigmaf;&euro;&#x4E00;&#x1F600;</p>", run(new HTML40Emitter(), HTMLEntityReferenceGenerator.HEX));
            // The XML method has no entity names: é is 233, ς is 962 and € is 8364. The empty
            // Properties give a UTF-8 declaration.
            Assert.Equal("<?xml version=\"1.0\" encoding=\"UTF-8\"?><p>&#233;&#962;&#8364;&#19968;&#128512;</p>", run(new XMLEmitter(), DecimalCharacterReferenceGenerator.THE_INSTANCE));
        }
    
        [Fact]
        public void HeadGetsAContentTypeMetaElementInPlaceOfAnyOther()
        {
            System.Action<Saxon.Hej.@event.Receiver> body(NodeName html, NodeName head, NodeName meta, NamespaceMap ns) => r =>
            {
                start(r, html, ns);
                start(r, head, ns);
                start(r, meta, ns, "HTTP-EQUIV", "content-type", "content", "old");
                r.endElement();
                start(r, meta, ns, "name", "k");
                r.endElement();
                r.endElement();
                r.endElement();
            };
            // The supplied content-type meta is dropped, whatever case it has. A new one built
            // from media-type and encoding leads the head, and the other meta is kept. The element
            // names keep their case, and the html method indents by default.
            Assert.Equal("<!DOCTYPE html>\n<html>\n   <HEAD>\n      <meta http-equiv=\"Content-Type\" content=\"text/plain; charset=US-ASCII\">\n      <meta name=\"k\">\n   </HEAD>\n</html>",
                serialize("method=html|media-type=text/plain|encoding=US-ASCII", body(new NoNamespaceName("html"), new NoNamespaceName("HEAD"), new NoNamespaceName("meta"), NamespaceMap.emptyMap())));
            NamespaceMap x = NamespaceMap.of("", NamespaceUri.XHTML);
            // For XHTML the content type defaults to text/html with UTF-8.
            Assert.Equal("<html xmlns=\"http://www.w3.org/1999/xhtml\"><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=UTF-8\" /><meta name=\"k\" /></head></html>",
                serialize("method=xhtml|omit-xml-declaration=yes", body(new FingerprintedQName("", NamespaceUri.XHTML, "html"), new FingerprintedQName("", NamespaceUri.XHTML, "head"), new FingerprintedQName("", NamespaceUri.XHTML, "meta"), x)));
            // include-content-type=no adds no meta, and HTML 4 writes no doctype unasked.
            Assert.Equal("<html><head></head></html>", serialize("method=html|indent=no|include-content-type=no|html-version=4", r => { start(r, "html"); start(r, "head"); r.endElement(); r.endElement(); }));
        }
    }
}
