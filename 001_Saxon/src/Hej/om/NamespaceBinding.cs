namespace Saxon.Hej.om
{
    /// <summary>
    /// A binding of a prefix to a namespace URI: a namespace declaration or undeclaration.
    /// </summary>
    public sealed class NamespaceBinding
    {
        private readonly string prefix;
        private readonly NamespaceUri uri;

        public NamespaceBinding(string prefix, NamespaceUri uri)
        {
            this.prefix = prefix ?? "";
            this.uri = uri ?? NamespaceUri.NULL;
        }

        public string getPrefix()
        {
            return prefix;
        }

        public NamespaceUri getNamespaceUri()
        {
            return uri;
        }

        /// <summary>Ask whether this is <c>xmlns=""</c>, undeclaring the default namespace.</summary>
        public bool isDefaultUndeclaration()
        {
            return prefix.Length == 0 && uri.isEmpty();
        }

        public override bool Equals(object other)
        {
            return other is NamespaceBinding b && prefix == b.prefix && uri.Equals(b.uri);
        }

        public override int GetHashCode()
        {
            return prefix.GetHashCode() ^ uri.GetHashCode();
        }

        public override string ToString()
        {
            return prefix + "=" + uri;
        }
    }
}
