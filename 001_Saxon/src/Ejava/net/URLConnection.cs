using System.IO;

namespace Saxon.Ejava.net
{
    /// <summary>
    /// An open connection to the resource of a URL, giving its content and what is known about it.
    /// </summary>
    public class URLConnection
    {
        protected readonly URL url;
        private readonly Stream input;

        public URLConnection(URL url, Stream input)
        {
            this.url = url;
            this.input = input;
        }

        public virtual Stream getInputStream() => input;

        /// <summary>The content encoding (such as "gzip") the content is delivered in, or null if none is declared.</summary>
        public virtual string getContentEncoding() => null;

        /// <summary>The declared media type with its parameters, or null if none is declared.</summary>
        public virtual string getContentType() => null;
    }
}
