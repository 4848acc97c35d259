namespace Saxon.Hej.om
{
    /// <summary>
    /// The name of a node: prefix, namespace URI and local part, and possibly a fingerprint in a
    /// NamePool. Implementations for the same (URI, local part) are equal and hash alike, whatever
    /// their prefixes.
    /// </summary>
    public interface NodeName
    {
        string getPrefix();

        NamespaceUri getNamespaceUri();

        /// <summary>The namespace URI as a string, "" for no namespace.</summary>
        string getURI();

        string getLocalPart();

        /// <summary>The name as written: <c>prefix:local</c>, or <c>local</c>.</summary>
        string getDisplayName();

        StructuredQName getStructuredQName();

        bool hasURI(NamespaceUri ns);

        NamespaceBinding getNamespaceBinding();

        /// <summary>Ask whether the fingerprint is known without consulting a NamePool.</summary>
        bool hasFingerprint();

        /// <summary>The fingerprint, or -1 if it is not known.</summary>
        int getFingerprint();

        /// <summary>The fingerprint, allocated in the given pool if not already known.</summary>
        int obtainFingerprint(NamePool namePool);
    }
}
