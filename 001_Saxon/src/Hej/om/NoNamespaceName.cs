namespace Saxon.Hej.om
{
    /// <summary>
    /// A node name in no namespace and with no prefix: just a local part.
    /// </summary>
    public class NoNamespaceName : AbstractNodeName
    {
        private readonly string localName;
        /// <summary>
        /// -1 means no fingerprint has been obtained yet.
        /// </summary>
        private int fingerprint = -1;

        public NoNamespaceName(string localName)
        {
            this.localName = localName;
        }

        public override string getPrefix()
        {
            return "";
        }

        public override NamespaceUri getNamespaceUri()
        {
            return NamespaceUri.NULL;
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
            // The first call allocates and caches the fingerprint. Later calls return the cached
            // value whichever pool they pass.
            if (fingerprint == -1)
            {
                fingerprint = pool.allocateFingerprint(NamespaceUri.NULL, localName);
            }
            return fingerprint;
        }
    }
}
