namespace Saxon.Hej.pattern.qname
{
    using Saxon.Hej.om;

    /// <summary>A condition on the names of nodes: a specific name, a wildcard, or a union of these.</summary>
    public interface QNameTest
    {
        bool matches(StructuredQName qname);
    }
}
