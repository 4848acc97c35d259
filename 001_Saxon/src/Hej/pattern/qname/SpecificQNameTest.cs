namespace Saxon.Hej.pattern.qname
{
    using Saxon.Hej.om;

    /// <summary>
    /// A test for one expanded name. With a name pool the name also has a fingerprint, which lets
    /// nodes from trees sharing that pool be matched by number; without one the fingerprint is -1.
    /// </summary>
    public sealed class SpecificQNameTest : QNameTest
    {
        private readonly StructuredQName name;
        private readonly NamePool pool;
        private readonly int fingerprint;

        public SpecificQNameTest(StructuredQName name, NamePool pool, int fingerprint)
        {
            this.name = name;
            this.pool = pool;
            this.fingerprint = fingerprint;
        }

        public SpecificQNameTest(StructuredQName name, NamePool pool)
            : this(name, pool, pool == null ? -1 : pool.allocateFingerprint(name.getNamespaceUri(), name.getLocalPart()))
        {
        }

        public SpecificQNameTest(NamePool pool, int fingerprint)
            : this(pool.getStructuredQName(fingerprint), pool, fingerprint)
        {
        }

        public StructuredQName getQName() => name;

        public NamePool getNamePool() => pool;

        public int getFingerprint() => fingerprint;

        public bool matches(StructuredQName qname) => name.Equals(qname);

        public override bool Equals(object obj) => obj is SpecificQNameTest other && other.name.Equals(name);

        public override int GetHashCode() => name.GetHashCode();

        public override string ToString() => name.getNamespaceUri().isEmpty() ? name.getLocalPart() : name.getEQName();
    }
}
