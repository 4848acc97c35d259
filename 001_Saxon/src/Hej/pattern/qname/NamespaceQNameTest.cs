namespace Saxon.Hej.pattern.qname
{
    using Saxon.Hej.om;

    /// <summary>The name test <c>prefix:*</c> or <c>Q{uri}*</c>: every name in one namespace matches.</summary>
    public sealed class NamespaceQNameTest : QNameTest
    {
        private readonly NamespaceUri uri;

        public NamespaceQNameTest(NamespaceUri uri)
        {
            this.uri = uri;
        }

        public NamespaceUri getNamespaceURI() => uri;

        /// <summary>
        /// Only the namespace is compared. The local part and the prefix of the name play no part.
        /// </summary>
        public bool matches(StructuredQName qname) => qname.getNamespaceUri().Equals(uri);

        /// <summary>
        /// Equals and GetHashCode both depend on the URI alone, so two tests for one namespace are
        /// interchangeable as keys.
        /// </summary>
        public override bool Equals(object obj) => obj is NamespaceQNameTest other && other.uri.Equals(uri);

        public override int GetHashCode() => uri.GetHashCode();

        public override string ToString() => "Q{" + uri + "}*";
    }
}
