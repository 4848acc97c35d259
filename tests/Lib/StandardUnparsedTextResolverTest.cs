using System.IO;
using System.Text;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Hej;
using Saxon.Hej.lib;
using Saxon.Hej.trans;
using Xunit;

namespace Saxon.Tests.Lib
{
    public class StandardUnparsedTextResolverTest
    {
        private static string Read(byte[] bytes, string encoding, bool fallback) =>
            StandardUnparsedTextResolver.getReaderFromStreamSource(new StreamSource(new MemoryStream(bytes)), encoding, new Configuration(), false, fallback).ReadToEnd();

        [Fact]
        public void StreamsAreDecodedInTheGivenOrInferredEncoding()
        {
            // A little-endian UTF-16 byte order mark lets the encoding be inferred when none is
            // given.
            byte[] utf16 = Encoding.Unicode.GetPreamble();
            utf16 = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Concat(utf16, Encoding.Unicode.GetBytes("h\u00e9")));
            Assert.Equal("h\u00e9", Read(utf16, null, false));
            Assert.Equal("h\u00e9", Read(Encoding.Latin1.GetBytes("h\u00e9"), "iso-8859-1", false));
            // The byte 0xFF cannot be decoded here. With fallback it becomes U+FFFD, and without
            // fallback decoding throws.
            byte[] bad = { 0x61, 0xFF };
            Assert.Equal("a\uFFFD", Read(bad, null, true));
            Assert.Throws<DecoderFallbackException>(() => Read(bad, null, false));
            // A source with no stream fails as an XPathException.
            Assert.Throws<XPathException>(() => StandardUnparsedTextResolver.getReaderFromStreamSource(new StreamSource((Stream)null), null, new Configuration(), false, false));
        }
    }
}
