namespace Saxon.Hej.om
{
    /// <summary>
    /// A node name held as prefix, URI and local part, with the fingerprint cached once known.
    /// </summary>
    public class FingerprintedQName : AbstractNodeName
    {
        private readonly string prefix;
        private readonly NamespaceUri uri;
        private readonly string localName;
        private int fingerprint = -1;

        public FingerprintedQName(string prefix, NamespaceUri uri, string localName)
        {
            this.prefix = prefix ?? "";
            this.uri = uri ?? NamespaceUri.NULL;
            this.localName = localName;
        }

        public FingerprintedQName(string prefix, NamespaceUri uri, string localName, int fingerprint)
            : this(prefix, uri, localName)
        {
            this.fingerprint = fingerprint;
        }

        public FingerprintedQName(StructuredQName name)
            : this(name.getPrefix(), name.getNamespaceUri(), name.getLocalPart())
        {
        }

        /// <summary>Make the name and allocate its fingerprint in the given pool.</summary>
        public FingerprintedQName(StructuredQName name, NamePool pool)
            : this(name.getPrefix(), name.getNamespaceUri(), name.getLocalPart())
        {
            obtainFingerprint(pool);
        }

        /// <summary>Make a name from <c>Q{uri}local</c>, or from a plain local name, which is in no namespace.</summary>
        public static FingerprintedQName fromEQName(string eqName)
        {
            return new FingerprintedQName(StructuredQName.fromEQName40(eqName));
        }

        public override string getPrefix()
        {
            return prefix;
        }

        public override NamespaceUri getNamespaceUri()
        {
            return uri;
        }

        public override string getLocalPart()
        {
            return localName;
        }

        public override bool hasFingerprint()
        {
            return fingerprint != -1;
        }

        public override int getFingerprint()
        {
            return fingerprint;
        }

        public override int obtainFingerprint(NamePool pool)
        {
            if (fingerprint == -1)
            {
                fingerprint = pool.allocateFingerprint(uri, localName);
                pool.suggestPrefix(prefix, uri);
            }
            return fingerprint;
        }
    }
}
