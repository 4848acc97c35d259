namespace Saxon.Hej.pattern.qname
{
    using Saxon.Hej.om;

    /// <summary>The name test <c>*</c>: every name matches.</summary>
    public sealed class AnyQNameTest : QNameTest
    {
        /// <summary>
        /// The constructor is private, so every use shares this one instance.
        /// </summary>
        private static readonly AnyQNameTest INSTANCE = new AnyQNameTest();

        private AnyQNameTest() { }

        public static AnyQNameTest getInstance() => INSTANCE;

        public bool matches(StructuredQName qname) => true;

        public override string ToString() => "*";
    }
}
