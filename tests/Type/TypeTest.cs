using Saxon.Hej.om;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Xunit;

namespace Saxon.Tests.Type
{
    using Type = Saxon.Hej.type.Type;

    public class TypeTest
    {
        [Fact]
        public void PrimitiveTypesSubtypesAndDisplayNames()
        {
            Assert.True(Type.isPrimitiveAtomicType(StandardNames.XS_DECIMAL));
            Assert.False(Type.isPrimitiveAtomicType(StandardNames.XS_ANY_ATOMIC_TYPE));
            Assert.False(Type.isPrimitiveAtomicType(StandardNames.XS_INT));
            Assert.True(Type.isSubType(BuiltInAtomicType.INT, BuiltInAtomicType.DECIMAL));
            Assert.True(Type.isSubType(BuiltInAtomicType.INT, BuiltInAtomicType.INT));
            Assert.False(Type.isSubType(BuiltInAtomicType.DECIMAL, BuiltInAtomicType.INT));
            Assert.Equal("xs:string", Type.displayTypeName(StringValue.EMPTY_STRING));
        }
    }
}
