namespace Saxon.Hej.om
{
    /// <summary>The name of a node, read from the node itself when asked.</summary>
    public class NameOfNode : NodeName
    {
        private readonly NodeInfo node;

        /// <summary>
        /// Private: instances come only from makeName, which never wraps an unnamed node.
        /// </summary>
        private NameOfNode(NodeInfo node)
        {
            this.node = node;
        }

        /// <summary>The name of the node, or null if the node has no name (a document, text or comment node).</summary>
        public static NodeName makeName(NodeInfo node)
        {
            // An empty local part is taken to mean that the node has no name.
            return node.getLocalPart().Length == 0 ? null : new NameOfNode(node);
        }

        public string getPrefix() => node.getPrefix();

        public NamespaceUri getNamespaceUri() => node.getNamespaceUri();

        public string getURI() => node.getNamespaceUri().ToString();

        public string getLocalPart() => node.getLocalPart();

        public string getDisplayName() => node.getDisplayName();

        public StructuredQName getStructuredQName() => new StructuredQName(getPrefix(), getNamespaceUri(), getLocalPart());

        public bool hasURI(NamespaceUri ns) => node.getNamespaceUri().Equals(ns);

        public NamespaceBinding getNamespaceBinding() => new NamespaceBinding(getPrefix(), getNamespaceUri());

        public bool hasFingerprint() => node.hasFingerprint();

        /// <summary>
        /// -1 when the node has no fingerprint.
        /// </summary>
        public int getFingerprint() => node.hasFingerprint() ? node.getFingerprint() : -1;

        public int obtainFingerprint(NamePool namePool)
        {
            // A fingerprint allocated from the pool is not kept. Every call on a node without one
            // therefore asks the pool again.
            return node.hasFingerprint() ? node.getFingerprint() : namePool.allocateFingerprint(getNamespaceUri(), getLocalPart());
        }

        public override bool Equals(object obj)
        {
            // Equality uses only the local part and namespace URI, never fingerprints or prefixes,
            // unlike AbstractNodeName.
            return obj is NodeName other && getLocalPart() == other.getLocalPart() && getNamespaceUri().Equals(other.getNamespaceUri());
        }

        /// <summary>
        /// Built from the same two parts that Equals compares.
        /// </summary>
        public override int GetHashCode() => getLocalPart().GetHashCode() ^ getNamespaceUri().GetHashCode();

        public override string ToString() => getDisplayName();
    }
}
