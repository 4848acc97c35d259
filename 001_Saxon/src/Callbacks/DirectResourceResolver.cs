namespace Saxon.Callbacks
{
    using System;
    using System.IO;
    using Saxon.Ejavax.xml.transform;
    using Saxon.Ejavax.xml.transform.stream;
    using Saxon.Hej;
    using Saxon.Hej.lib;
    using Saxon.Hej.trans;
    using Saxon.Impl.Overrides;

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
        /// <exception cref="XPathException">with no error code (the caller adds the one its function defines) and a FileNotFoundException as cause, if the resource cannot be read</exception>
        public Source resolve(JJ_ResourceRequest request)
        {
            Uri absolute = makeAbsolute(request.uri, request.baseUri);
            if (absolute == null)
            {
                return null;
            }
            try
            {
                return new StreamSource(ResourceLoader.urlStream(config, absolute.AbsoluteUri), absolute.AbsoluteUri);
            }
            catch (IOException e)
            {
                throw new XPathException("Cannot read " + absolute.AbsoluteUri + ": " + e.Message, new Saxon.Ejava.io.FileNotFoundException(e.Message));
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
