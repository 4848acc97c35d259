namespace Saxon.Hej.pattern.qname
{
    using Saxon.Hej.om;

    /// <summary>The name test <c>*:local</c>: a given local name in any namespace, or none.</summary>
    public sealed class LocalQNameTest : QNameTest
    {
        private readonly string localName;

        public LocalQNameTest(string localName)
        {
            this.localName = localName;
        }

        public bool matches(StructuredQName qname) => qname.getLocalPart() == localName;

        public override bool Equals(object obj) => obj is LocalQNameTest other && other.localName == localName;

        public override int GetHashCode() => localName.GetHashCode();

        public override string ToString() => "*:" + localName;
    }
}
