using Saxon.Hej;
using Saxon.Hej.om;
using Saxon.Hej.pattern.qname;
using Saxon.Hej.type;
using Saxon.Hej.type.gnode;
using Xunit;

namespace Saxon.Tests.Static
{
    public class TypeHierarchyTest
    {
        private static readonly Configuration Config = new Configuration();
        private static readonly TypeHierarchy Th = Config.getTypeHierarchy();

        [Fact]
        public void AtomicTypesRelateByDerivation()
        {
            Assert.Equal(Affinity.SUBSUMED_BY, Th.relationship(BuiltInAtomicType.INTEGER, BuiltInAtomicType.DECIMAL));
            Assert.Equal(Affinity.SUBSUMES, Th.relationship(BuiltInAtomicType.ANY_ATOMIC, BuiltInAtomicType.STRING));
            Assert.Equal(Affinity.DISJOINT, Th.relationship(BuiltInAtomicType.STRING, BuiltInAtomicType.INTEGER));
            Assert.Equal(Affinity.SUBSUMED_BY, Th.relationship(BuiltInAtomicType.ID, AnyItemType.INSTANCE));
            Assert.True(Th.isSubType(BuiltInAtomicType.ID, BuiltInAtomicType.STRING));
            Assert.False(Th.isSubType(BuiltInAtomicType.DECIMAL, BuiltInAtomicType.INTEGER));
            Assert.Equal(Affinity.DISJOINT, Th.relationship(BuiltInAtomicType.STRING, NodeKindType.TEXT));
        }

        [Fact]
        public void NodeTypesRelateByKindNameAndContent()
        {
            XNodeType node = AnyXNodeType.getInstance();
            NamedXNodeType a = NamedXNodeType.make(Saxon.Hej.type.Type.ELEMENT, NamespaceUri.NULL, "a", Config);
            NamedXNodeType b = NamedXNodeType.make(Saxon.Hej.type.Type.ELEMENT, NamespaceUri.NULL, "b", Config);
            NamedXNodeType attA = NamedXNodeType.make(Saxon.Hej.type.Type.ATTRIBUTE, NamespaceUri.NULL, "a", Config);
            NamedXNodeType anyA = new NamedXNodeType(Saxon.Hej.type.Type.ELEMENT, new LocalQNameTest("a"), Config);
            NamedXNodeType intElements = new NamedXNodeType(Saxon.Hej.type.Type.ELEMENT, AnyQNameTest.getInstance(), BuiltInAtomicType.INTEGER, false, Config);
            NamedXNodeType nillableIntElements = new NamedXNodeType(Saxon.Hej.type.Type.ELEMENT, AnyQNameTest.getInstance(), BuiltInAtomicType.INTEGER, true, Config);

            Assert.Equal(Affinity.SUBSUMES, Th.relationship(node, NodeKindType.TEXT));
            Assert.Equal(Affinity.SUBSUMED_BY, Th.relationship(a, NodeKindType.ELEMENT));
            Assert.Equal(Affinity.DISJOINT, Th.relationship(a, b));
            Assert.Equal(Affinity.DISJOINT, Th.relationship(a, attA));
            Assert.Equal(Affinity.SUBSUMES, Th.relationship(anyA, a));
            Assert.Equal(Affinity.OVERLAPS, Th.relationship(a, intElements));
            Assert.Equal(Affinity.SUBSUMED_BY, Th.relationship(intElements, nillableIntElements));
            Assert.Equal(Affinity.SUBSUMED_BY, Th.relationship(new DocumentNodeType(a), NodeKindType.DOCUMENT));
            Assert.Equal(Affinity.SUBSUMES, Th.relationship(AnyGNodeType.getInstance(), node));
        }
    }
}
