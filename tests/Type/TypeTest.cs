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
            // xs:decimal is primitive; xs:anyAtomicType sits above the primitives and xs:int is
            // derived, so neither of them counts.
            Assert.True(Type.isPrimitiveAtomicType(StandardNames.XS_DECIMAL));
            Assert.False(Type.isPrimitiveAtomicType(StandardNames.XS_ANY_ATOMIC_TYPE));
            Assert.False(Type.isPrimitiveAtomicType(StandardNames.XS_INT));
            // Subtyping is reflexive and follows derivation in one direction only: int is under
            // decimal, never the reverse.
            Assert.True(Type.isSubType(BuiltInAtomicType.INT, BuiltInAtomicType.DECIMAL));
            Assert.True(Type.isSubType(BuiltInAtomicType.INT, BuiltInAtomicType.INT));
            Assert.False(Type.isSubType(BuiltInAtomicType.DECIMAL, BuiltInAtomicType.INT));
            Assert.Equal("xs:string", Type.displayTypeName(StringValue.EMPTY_STRING));
        }
    

        [Fact]
        public void GuaranteedAndGeneralComparability()
        {
            BuiltInAtomicType str = BuiltInAtomicType.STRING, untyped = BuiltInAtomicType.UNTYPED_ATOMIC, dur = BuiltInAtomicType.DURATION;
            // Integer and double pass through numeric promotion, and string and anyURI through URI
            // promotion.
            Assert.True(Type.isGuaranteedComparable(BuiltInAtomicType.INTEGER, BuiltInAtomicType.DOUBLE, true));
            Assert.True(Type.isGuaranteedComparable(str, BuiltInAtomicType.ANY_URI, true));
            // Two durations pass only with the flag false and fail with it true.
            Assert.True(Type.isGuaranteedComparable(dur, dur, false));
            Assert.False(Type.isGuaranteedComparable(dur, dur, true));
            Assert.False(Type.isGuaranteedComparable(str, BuiltInAtomicType.INTEGER, false));
            // anyAtomicType could hold any value, so nothing about it is guaranteed.
            Assert.False(Type.isGuaranteedComparable(BuiltInAtomicType.ANY_ATOMIC, BuiltInAtomicType.ANY_ATOMIC, false));

            // General comparability is looser: untypedAtomic is cast to the other side, so integer
            // passes while QName fails.
            Assert.True(Type.isGenerallyComparable(dur, dur, true));
            Assert.True(Type.isGenerallyComparable(untyped, BuiltInAtomicType.INTEGER, true));
            Assert.False(Type.isGenerallyComparable(untyped, BuiltInAtomicType.QNAME, true));
            // With anyAtomicType on one side, some pairing could still succeed.
            Assert.True(Type.isGenerallyComparable(BuiltInAtomicType.ANY_ATOMIC, BuiltInAtomicType.QNAME, true));
            Assert.False(Type.isGenerallyComparable(str, BuiltInAtomicType.INTEGER, false));
            // QName against QName fails with the flag true.
            Assert.False(Type.isGenerallyComparable(BuiltInAtomicType.QNAME, BuiltInAtomicType.QNAME, true));
        }
    }
}
