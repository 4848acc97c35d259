namespace Saxon.Hej.type.gnode
{
    using Saxon.Hej.om;
    using Saxon.Hej.pattern.qname;

    /// <summary>
    /// A name test not tied to any configuration: it matches nodes by comparing names rather than
    /// name-pool fingerprints, so it can be built once and shared (for example in function signatures).
    /// </summary>
    public class PortableNamedXNodeType : NamedXNodeType
    {
        public PortableNamedXNodeType(int nodeKind, QNameTest qNameTest) : base(nodeKind, qNameTest, null)
        {
        }

        public PortableNamedXNodeType(int nodeKind, StructuredQName name) : this(nodeKind, new SpecificQNameTest(name, null))
        {
        }
    }
}
