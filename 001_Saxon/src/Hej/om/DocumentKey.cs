namespace Saxon.Hej.om
{
    /// <summary>The key of a document in a document pool: its absolute URI, with file URIs in one normal form.</summary>
    public class DocumentKey
    {
        private readonly string uri;

        public DocumentKey(string uri)
        {
            this.uri = normalizeURI(uri);
        }

        /// <summary>A file URI in the form file:///path, so that file:/path and file:///path give the same key; other URIs unchanged.</summary>
        public static string normalizeURI(string uri)
        {
            if (uri != null && uri.StartsWith("file:") && global::System.Uri.TryCreate(uri, global::System.UriKind.Absolute, out global::System.Uri u))
            {
                return u.AbsoluteUri;
            }
            return uri;
        }

        public override bool Equals(object obj) => obj is DocumentKey k && k.uri == uri;

        public override int GetHashCode() => uri == null ? 0 : uri.GetHashCode();

        public override string ToString() => uri;
    }
}
