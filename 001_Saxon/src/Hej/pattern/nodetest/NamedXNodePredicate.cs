namespace Saxon.Hej.pattern.nodetest
{
    using Saxon.Hej.om;

    /// <summary>
    /// A node predicate that selects nodes of one kind by name, so that a tree can look nodes up by
    /// fingerprint instead of testing each one.
    /// </summary>
    public interface NamedXNodePredicate : NodePredicate
    {
        /// <summary>The kind of the nodes selected, a constant of <c>Saxon.Hej.type.Type</c>.</summary>
        int getNodeKind();

        /// <summary>The fingerprint every selected node has, or -1 if there is no single one.</summary>
        int getRequiredFingerprint();

        /// <summary>The name every selected node has, or null if there is no single one.</summary>
        StructuredQName getMatchingNodeName();

        /// <summary>True if a node of the right kind with the required fingerprint is certain to match.</summary>
        bool isFingerprintSufficient();
    }
}
