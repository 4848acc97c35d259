using System;
using System.IO;
using System.Net.Http;

namespace Saxon.Ejava.net
{
    /// <summary>
    /// An absolute URL, whose resource can be read when its protocol is file, http or https.
    /// </summary>
    public class URL
    {
        private static readonly HttpClient client = new HttpClient();

        private readonly Uri uri;

        /// <exception cref="UriFormatException">if the string is not an absolute URI</exception>
        public URL(string spec) : this(new Uri(spec, UriKind.Absolute)) { }

        public URL(Uri uri)
        {
            if (!uri.IsAbsoluteUri) {
                throw new UriFormatException("URL is not absolute: " + uri);
            }
            this.uri = uri;
        }

        /// <summary>The scheme, in lower case, such as "http" or "file".</summary>
        public string getProtocol() => uri.Scheme;

        /// <summary>The path part; for a file URL, the local file path it names.</summary>
        public string getPath() => uri.IsFile ? uri.LocalPath : uri.AbsolutePath;

        public Uri toURI() => uri;

        /// <summary>Opens the resource for reading.</summary>
        /// <exception cref="IOException">if the protocol is not file, http or https, or the resource cannot be read</exception>
        public Stream openStream()
        {
            if (uri.IsFile) {
                return System.IO.File.OpenRead(getPath());
            }
            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps) {
                throw new IOException("Cannot handle protocol " + uri.Scheme);
            }
            try {
                HttpResponseMessage response = client.Send(new HttpRequestMessage(HttpMethod.Get, uri));
                response.EnsureSuccessStatusCode();
                return response.Content.ReadAsStream();
            } catch (HttpRequestException e) {
                throw new IOException("Failed to retrieve HTTP resource " + uri, e);
            }
        }
    }
}
