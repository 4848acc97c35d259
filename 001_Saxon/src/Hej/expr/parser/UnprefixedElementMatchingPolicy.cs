namespace Saxon.Hej.expr.parser
{
    /// <summary>How an unprefixed element name in a path step or pattern matches the names of elements.</summary>
    public enum UnprefixedElementMatchingPolicy
    {
        /// <summary>The name is in the default element namespace (no namespace if there is none).</summary>
        DEFAULT_NAMESPACE,
        /// <summary>Only the local part is compared: elements in any namespace match.</summary>
        ANY_NAMESPACE,
        /// <summary>Elements in the default element namespace and elements in no namespace both match.</summary>
        DEFAULT_NAMESPACE_OR_NONE
    }
}
