namespace Saxon.Callbacks
{
    using System;
    using System.IO;
    using Saxon.Ejava.net;
    using Saxon.Ejavax.xml.transform;
    using Saxon.Ejavax.xml.transform.stream;
    using Saxon.Hej;
    using Saxon.Hej.lib;
    using Saxon.Hej.trans;

    /// <summary>
    /// The resolver of last resort: reads the resource at the requested URI itself (made absolute against
    /// the request's base URI), giving a StreamSource with the stream open.
    /// </summary>
    public class DirectResourceResolver : JJ_ResourceResolver
    {
        private readonly Configuration config;

        public DirectResourceResolver(Configuration config)
        {
            this.config = config;
        }

        /// <summary>The opened resource, or null if the request holds no URI that can be made absolute.</summary>
        /// <exception cref="XPathException">FODC0002, if the resource cannot be read</exception>
        public Source resolve(JJ_ResourceRequest request)
        {
            Uri absolute = makeAbsolute(request.uri, request.baseUri);
            if (absolute == null)
            {
                return null;
            }
            try
            {
                return new StreamSource(new URL(absolute).openStream(), absolute.AbsoluteUri);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                throw new XPathException("Cannot read " + absolute.AbsoluteUri + ": " + e.Message, "FODC0002");
            }
        }

        internal static Uri makeAbsolute(string uri, string baseUri)
        {
            if (uri == null)
            {
                return null;
            }
            if (Uri.TryCreate(uri, UriKind.Absolute, out Uri abs))
            {
                return abs;
            }
            if (baseUri != null && Uri.TryCreate(baseUri, UriKind.Absolute, out Uri b) && Uri.TryCreate(b, uri, out abs))
            {
                return abs;
            }
            return null;
        }
    }
}
