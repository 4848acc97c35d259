namespace Saxon.Hej.pattern.qname
{
    using System.Collections.Generic;
    using System.Linq;
    using Saxon.Hej.om;

    /// <summary>A name test that matches a name if any of its member tests does; with no members it matches nothing.</summary>
    public sealed class UnionQNameTest : QNameTest
    {
        private readonly List<QNameTest> tests;

        public UnionQNameTest(IList<QNameTest> tests)
        {
            this.tests = new List<QNameTest>(tests);
        }

        public IList<QNameTest> getTests() => tests;

        public bool matches(StructuredQName qname) => tests.Any(t => t.matches(qname));

        public override string ToString() => string.Join("|", tests);
    }
}
