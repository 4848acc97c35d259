namespace Saxon.Hej.om
{
    /// <summary>
    /// The behaviour shared by the NodeName implementations: derived names, and equality by
    /// fingerprint when both are known, otherwise by URI and local part.
    /// </summary>
    public abstract class AbstractNodeName : NodeName
    {
        public abstract string getPrefix();

        public abstract NamespaceUri getNamespaceUri();

        public abstract string getLocalPart();

        public abstract bool hasFingerprint();

        public abstract int getFingerprint();

        public abstract int obtainFingerprint(NamePool namePool);

        public string getURI()
        {
            return getNamespaceUri().ToString();
        }

        public string getDisplayName()
        {
            string prefix = getPrefix();
            // With no prefix this is the bare local part; otherwise it is "prefix:local".
            return prefix.Length == 0 ? getLocalPart() : prefix + ":" + getLocalPart();
        }

        public StructuredQName getStructuredQName()
        {
            return new StructuredQName(getPrefix(), getNamespaceUri(), getLocalPart());
        }

        public bool hasURI(NamespaceUri ns)
        {
            return getNamespaceUri().Equals(ns);
        }

        public NamespaceBinding getNamespaceBinding()
        {
            return new NamespaceBinding(getPrefix(), getNamespaceUri());
        }

        public override bool Equals(object other)
        {
            if (!(other is NodeName n))
            {
                return false;
            }
            // Fingerprints decide only when both names have one. Otherwise the local part and
            // namespace URI are compared, and the prefix never takes part.
            if (hasFingerprint() && n.hasFingerprint())
            {
                return getFingerprint() == n.getFingerprint();
            }
            return getLocalPart() == n.getLocalPart() && getNamespaceUri().Equals(n.getNamespaceUri());
        }

        public override int GetHashCode()
        {
            // The hash uses only the URI and local part, never the fingerprint. It therefore stays
            // the same if a fingerprint is allocated later.
            return StructuredQName.computeHashCode(getNamespaceUri(), getLocalPart());
        }

        public override string ToString()
        {
            return getDisplayName();
        }
    }
}
