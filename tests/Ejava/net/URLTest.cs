using System;
using System.IO;
using System.Net.Http;
using System.Text;
using Saxon.Ejava.net;
using Xunit;

namespace Saxon.Tests.Ejava.net
{
    public class URLTest
    {
        [Fact]
        public void FileUrlNamesAndOpensTheLocalFile()
        {
            string path = Path.Combine(Path.GetTempPath(), "url test " + Guid.NewGuid() + ".xml");
            System.IO.File.WriteAllText(path, "<a/>");
            try {
                URL url = new URL(new Uri(path).AbsoluteUri);
                Assert.Equal("file", url.getProtocol());
                Assert.Equal(path, url.getPath());
                using (StreamReader r = new StreamReader(url.openStream())) {
                    Assert.Equal("<a/>", r.ReadToEnd());
                }
            } finally {
                System.IO.File.Delete(path);
            }
            Assert.Equal("/x/a%20b", new URL("http://h/x/a%20b?q").getPath());
            Assert.Throws<IOException>(() => new URL("ftp://h/x").openStream());
            Assert.Throws<UriFormatException>(() => new URL("x/a.xml"));
        }

        [Fact]
        public void HttpConnectionReportsTheResponseContentAndHeaders()
        {
            URL url = new URL("http://example.com/d.xml");
            HttpResponseMessage response = new HttpResponseMessage {
                Content = new StringContent("<d/>", Encoding.UTF8, "application/xml")
            };
            response.Content.Headers.ContentEncoding.Add("gzip");
            URLConnection conn = new HttpURLConnection(url, response);
            Assert.Equal("application/xml; charset=utf-8", conn.getContentType());
            Assert.Equal("gzip", conn.getContentEncoding());
            Assert.Equal("<d/>", new StreamReader(conn.getInputStream()).ReadToEnd());

            URLConnection plain = new URLConnection(url, new MemoryStream());
            Assert.Null(plain.getContentType());
            Assert.Null(plain.getContentEncoding());
        }
    }
}
