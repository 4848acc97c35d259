using System.IO;
using System.Text;
using Saxon.Hej;
using Saxon.Hej.resource;
using Saxon.Impl.Overrides;
using Xunit;

namespace Saxon.Tests.Impl.Overrides
{
    public class ResourceLoaderTest
    {
        [Fact]
        public void ReadersDecodeFilesInTheEncodingTheirStartShows()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            try
            {
                string latin = Path.Combine(dir, "latin.xml");
                // Here the encoding declaration is the only hint. If it were ignored, the single
                // E9 byte would be decoded wrongly.
                File.WriteAllBytes(latin, Encoding.Latin1.GetBytes("<?xml version='1.0' encoding='iso-8859-1'?><a>\u00e9</a>"));
                string utf16 = Path.Combine(dir, "u16.xml");
                // This file has no byte order mark and no declaration. The reader must infer
                // big-endian UTF-16 from the first bytes alone.
                File.WriteAllBytes(utf16, Encoding.BigEndianUnicode.GetBytes("<a>\u00e9</a>"));
                string plain = Path.Combine(dir, "plain.txt");
                File.WriteAllBytes(plain, Encoding.UTF8.GetBytes("\u00e9t\u00e9"));
                Configuration config = new Configuration();
                using (TextReader r = ResourceLoader.urlReader(config, new System.Uri(latin).AbsoluteUri, null))
                    Assert.EndsWith("<a>\u00e9</a>", r.ReadToEnd());
                using (TextReader r = ResourceLoader.urlReader(config, new System.Uri(utf16).AbsoluteUri, null))
                    Assert.Equal("<a>\u00e9</a>", r.ReadToEnd());
                // Plain text carries no encoding hint, so one is passed explicitly.
                using (TextReader r = ResourceLoader.urlReader(config, new System.Uri(plain).AbsoluteUri, "utf-8"))
                    Assert.Equal("\u00e9t\u00e9", r.ReadToEnd());

                // The media type matches case-insensitively and the +xml suffix counts as XML. The
                // quotes around the charset are removed.
                var ct = new ParsedContentType("Application/XHTML+xml; charset=\"ISO-8859-1\"");
                Assert.True(ct.isXmlMediaType);
                Assert.Equal("ISO-8859-1", ct.encoding);
                Assert.False(new ParsedContentType("text/plain").isXmlMediaType);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
