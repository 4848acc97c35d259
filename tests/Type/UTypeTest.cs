using Saxon.Hej.om;
using Saxon.Hej.type;
using Saxon.Hej.type.gnode;
using Xunit;

namespace Saxon.Tests.Type
{
    public class UTypeTest
    {
        [Fact]
        public void SetAlgebraAndComparability()
        {
            // XNODE covers the parent node kinds plus attributes.
            Assert.True(UType.XNODE.subsumes(UType.PARENT_NODE_KINDS.union(UType.ATTRIBUTE)));
            // Text nodes never have children, so they are not a parent kind.
            Assert.False(UType.PARENT_NODE_KINDS.subsumes(UType.TEXT));
            // Node kinds and numeric types are disjoint, so the result is VOID.
            Assert.Equal(UType.VOID, UType.PARENT_NODE_KINDS.intersection(UType.NUMERIC));
            Assert.True(UType.NUMERIC.overlaps(UType.DOUBLE));
            // A union prints its members joined by "|".
            Assert.Equal("element()|attribute()", UType.ELEMENT.union(UType.ATTRIBUTE).ToString());

            // Decimal and double meet through numeric promotion, untypedAtomic is cast to the
            // other side, and string meets anyURI.
            Assert.True(UType.isGenerallyComparable(UType.DECIMAL, UType.DOUBLE));
            Assert.True(UType.isGenerallyComparable(UType.UNTYPED_ATOMIC, UType.DATE));
            Assert.True(UType.isGenerallyComparable(UType.STRING, UType.ANY_URI));
            Assert.False(UType.isGenerallyComparable(UType.STRING, UType.DECIMAL));
            // Date and time are distinct types, so they never compare.
            Assert.False(UType.isGenerallyComparable(UType.DATE, UType.TIME));

            // QNames pass with the flag false and fail with it true.
            Assert.True(UType.isPossiblyComparable(UType.QNAME, UType.QNAME, false));
            Assert.False(UType.isPossiblyComparable(UType.QNAME, UType.QNAME, true));
            // One comparable pair is enough: date against date.
            Assert.True(UType.isPossiblyComparable(UType.STRING.union(UType.DATE), UType.DOUBLE.union(UType.DATE), true));
        }

        [Fact]
        public void AxesThatAreAlwaysEmpty()
        {
            // Kind 9 is a document node, which has no parent. Kind 2 is an attribute, which has no
            // siblings. Kind 3 is a text node, which has no children. Element (1) children can
            // exist.
            Assert.True(AxisInfo.isAlwaysEmpty(AxisInfo.PARENT, 9));
            Assert.False(AxisInfo.isAlwaysEmpty(AxisInfo.ANCESTOR_OR_SELF, 9));
            Assert.True(AxisInfo.isAlwaysEmpty(AxisInfo.FOLLOWING_SIBLING, 2));
            Assert.False(AxisInfo.isAlwaysEmpty(AxisInfo.FOLLOWING, 2));
            Assert.True(AxisInfo.isAlwaysEmpty(AxisInfo.CHILD, 3));
            Assert.False(AxisInfo.isAlwaysEmpty(AxisInfo.CHILD, 1));
            Assert.Equal(AxisInfo.PRECEDING_SIBLING, AxisInfo.getAxisNumber("preceding-sibling"));
            // An unknown axis name throws rather than returning a sentinel.
            Assert.Throws<Saxon.Hej.trans.XPathException>(() => AxisInfo.getAxisNumber("sideways"));
        }
    

        [Fact]
        public void ToItemTypeGivesTheNarrowestCoveringType()
        {
            // The result is the narrowest item type covering every member. Mixed node kinds widen
            // to any node, numeric widens to anyAtomicType, VOID gives ErrorType, and nodes mixed
            // with atomics give item().
            Assert.Same(NodeKindType.ELEMENT, UType.ELEMENT.toItemType());
            Assert.Same(AnyXNodeType.getInstance(), UType.ELEMENT.union(UType.TEXT).toItemType());
            Assert.Same(BuiltInAtomicType.DECIMAL, UType.DECIMAL.toItemType());
            Assert.Same(BuiltInAtomicType.ANY_ATOMIC, UType.NUMERIC.toItemType());
            Assert.Same(ErrorType.getInstance(), UType.VOID.toItemType());
            Assert.Same(AnyItemType.getInstance(), UType.ELEMENT.union(UType.STRING).toItemType());
        }
    }
}
