using System.IO;
using Saxon.Ejava.util;
using Saxon.Ejavax.xml.transform;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.serialize;
using Saxon.Hej.trans;
using Xunit;

namespace Saxon.Tests.Serialize
{
    public class SerializerFactoryTest
    {
        [Fact]
        public void ChecksAndNormalizesOutputProperties()
        {
            SerializerFactory sf = new SerializerFactory(new Configuration());
            // Boolean values are trimmed and accept synonyms such as "true" and "0", and are
            // normalized to yes/no.
            Assert.Equal("yes", sf.checkOutputProperty("indent", " true "));
            Assert.Equal("no", sf.checkOutputProperty("omit-xml-declaration", "0"));
            Assert.Equal("omit", sf.checkOutputProperty("standalone", "omit"));
            // A namespaced method goes from Clark form to EQName form. cdata-section-elements goes
            // the other way, to Clark form with single spaces.
            Assert.Equal("Q{http://x}m", sf.checkOutputProperty("method", "{http://x}m"));
            Assert.Equal("{http://a}b c", sf.checkOutputProperty("cdata-section-elements", " Q{http://a}b\n c "));
            // Properties in a foreign namespace pass through unchecked. An unknown name in no
            // namespace gives XQST0109 instead.
            Assert.Equal("v", sf.checkOutputProperty("{http://other}p", "v"));
            Assert.Equal("SEPM0016", Assert.Throws<XPathException>(() => sf.checkOutputProperty("indent", "maybe")).getErrorCodeQName().getLocalPart());
            Assert.Equal("SEPM0016", Assert.Throws<XPathException>(() => sf.checkOutputProperty("suppress-indentation", "p:q")).getErrorCodeQName().getLocalPart());
            Assert.Equal("SEPM0016", Assert.Throws<XPathException>(() => sf.checkOutputProperty("method", "pdf")).getErrorCodeQName().getLocalPart());
            Assert.Equal("XQST0109", Assert.Throws<XPathException>(() => sf.checkOutputProperty("colour", "red")).getErrorCodeQName().getLocalPart());
            // A name in the Saxon namespace is still validated, unlike other namespaces.
            Assert.Throws<XPathException>(() => sf.checkOutputProperty("{http://saxon.sf.net/}indent-spaces", "2"));
        }
    
        [Fact]
        public void WritesBytesInTheRequestedEncodingToStreamsAndFiles()
        {
            // Serializes <a> containing two non-ASCII characters. Bytes come back only for a
            // MemoryStream result; a file URI result yields null.
            byte[] run(Result result, string encoding, string bom)
            {
                Properties p = new Properties();
                p.setProperty("encoding", encoding);
                p.setProperty("omit-xml-declaration", "yes");
                p.setProperty("byte-order-mark", bom);
                Configuration config = new Configuration();
                Receiver r = config.getSerializerFactory().getReceiver(result, new SerializationProperties(p), config.makePipelineConfiguration());
                r.open();
                XMLEmitterTest.start(r, "a");
                XMLEmitterTest.text(r, "\u00E9\u20AC");
                r.endElement();
                r.close();
                return result is StreamResult sr && sr.getOutputStream() is MemoryStream ms ? ms.ToArray() : null;
            }
            // Only the UTF-8 case asks for a byte-order mark.
            Assert.Equal(new byte[] { 0x3C, 0x61, 0x3E, 0xE9, 0x26, 0x23, 0x78, 0x32, 0x30, 0x41, 0x43, 0x3B, 0x3C, 0x2F, 0x61, 0x3E },
                run(new StreamResult(new MemoryStream()), "ISO-8859-1", "no"));
            Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF, 0x3C, 0x61, 0x3E, 0xC3, 0xA9, 0xE2, 0x82, 0xAC, 0x3C, 0x2F, 0x61, 0x3E },
                run(new StreamResult(new MemoryStream()), "UTF-8", "yes"));
            Assert.Equal(new byte[] { 0x3C, 0x61, 0x3E, 0xE9, 0x80, 0x3C, 0x2F, 0x61, 0x3E }, run(new StreamResult(new MemoryStream()), "windows-1252", "no"));
            // A fresh GUID-named directory, so neither it nor "sub" exists before the call below.
            string dir = Path.Combine(Path.GetTempPath(), "ser-" + System.Guid.NewGuid());
            string file = Path.Combine(dir, "sub", "out.xml");
            // The result is a file URI whose directories are all missing, so this write has to
            // create them before the file can be read back.
            run(new StreamResult(new System.Uri(file).AbsoluteUri), "UTF-8", "no");
            Assert.Equal("<a>\u00E9\u20AC</a>", File.ReadAllText(file));
            // Recursive delete, because the directory holds "sub" and the file.
            Directory.Delete(dir, true);
        }

        [Fact]
        public void RawXsltResultIsNormalizedForTheXmlMethod()
        {
            Saxon.Api.Processor p = new Saxon.Api.Processor();
            string Run(string body)
            {
                Saxon.Api.Xslt30Transformer t = p.NewXsltCompiler().Compile(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(
                    "<xsl:stylesheet version='3.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'><xsl:output method='xml' build-tree='no' omit-xml-declaration='yes'/>" +
                    "<xsl:template name='xsl:initial-template'>" + body + "</xsl:template></xsl:stylesheet>")), new System.Uri("file:///s.xsl")).Load30();
                StringWriter sw = new StringWriter();
                t.CallTemplate(null, p.NewSerializer(sw));
                return sw.ToString();
            }
            // With build-tree=no, adjacent atomic values are separated by one space, and the
            // element follows with no separator.
            Assert.Equal("1 2<a/>", Run("<xsl:sequence select='1, 2'/><a/>"));
            // An attribute with no parent element fails with SENR0001 under the xml method,
            // whether it was constructed or selected from a tree.
            foreach (string attribute in new[] { "<xsl:attribute name='b'>1</xsl:attribute>", "<xsl:variable name='e'><a b='1'/></xsl:variable><xsl:sequence select='$e/*/@b'/>" })
            {
                Assert.Equal("SENR0001", Assert.Throws<Saxon.Api.SaxonApiException>(() => Run(attribute)).ErrorCode.LocalName);
            }
        }
    }
}
