using System.IO;
using Saxon.Impl.Helpers;
using Xunit;

namespace Saxon.Tests.Impl.Helpers
{
    public class IOUtilsTest
    {
        [Fact]
        public void WriterUsesTheNamedEncodingAndRejectsUnknownOnes()
        {
            MemoryStream utf8 = new MemoryStream();
            using (StreamWriter w = IOUtils.newOutputStreamWriter(utf8, "UTF-8")) {
                w.Write("\u00e9");
            }
            // U+00E9 is two bytes in UTF-8 (C3 A9) and one byte in ISO-8859-1 (E9).
            Assert.Equal(new byte[] { 0xC3, 0xA9 }, utf8.ToArray());
            MemoryStream latin1 = new MemoryStream();
            using (StreamWriter w = IOUtils.newOutputStreamWriter(latin1, "iso-8859-1")) {
                w.Write("\u00e9");
            }
            Assert.Equal(new byte[] { 0xE9 }, latin1.ToArray());
            // An unknown encoding name raises UnsupportedEncodingException, which callers can also
            // catch as an IOException.
            Saxon.Ejava.io.IOException e = Assert.Throws<Saxon.Ejava.io.UnsupportedEncodingException>(
                () => IOUtils.newOutputStreamWriter(new MemoryStream(), "no-such-encoding"));
            Assert.IsAssignableFrom<Saxon.Ejava.io.IOException>(e);
        }
    }
}
