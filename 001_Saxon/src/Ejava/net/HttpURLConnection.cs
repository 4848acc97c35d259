using System.IO;
using System.Linq;
using System.Net.Http;

namespace Saxon.Ejava.net
{
    /// <summary>
    /// A connection to an http or https URL, over the response received from it.
    /// </summary>
    public class HttpURLConnection : URLConnection
    {
        private readonly HttpResponseMessage response;

        public HttpURLConnection(URL url, HttpResponseMessage response) : base(url, null)
        {
            this.response = response;
        }

        public override Stream getInputStream() => response.Content.ReadAsStream();

        public override string getContentEncoding() => response.Content.Headers.ContentEncoding.FirstOrDefault();

        public override string getContentType() => response.Content.Headers.ContentType?.ToString();
    }
}
