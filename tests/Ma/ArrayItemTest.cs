using System.Collections.Generic;
using System.Linq;
using Saxon.Hej.ma.arrays;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Saxon.Hej.z;
using Saxon.Impl.DataModel;
using Xunit;

namespace Saxon.Tests.Ma
{
    public class ArrayItemTest
    {
        private static List<long> ints(ArrayItem array) => array.members().Select(m => ((Int64Value)m).longValue()).ToList();

        /// <summary>
        /// An array of the integers 1 to n.
        /// </summary>
        private static ArrayItem abc(int n) =>
            new SimpleArrayItem(Enumerable.Range(1, n).Select(i => (GroundedValue)new Int64Value(i)).ToList());

        [Fact]
        public void OutOfRangePositionsRaiseFOAY0001()
        {
            ArrayItem array = abc(3);
            string code(System.Action a) => Assert.Throws<UncheckedXPathException>(a).getXPathException().getErrorCodeQName().getLocalPart();
            // get is zero-based, so get(3) on three members is out of range. call is one-based, so
            // 0 fails and 3 returns the third member.
            Assert.Equal("FOAY0001", code(() => array.get(3)));
            Assert.Equal("FOAY0001", code(() => array.get(-1)));
            Assert.Equal("FOAY0001", code(() => array.call(null, new Sequence[] { Int64Value.ZERO })));
            Assert.Equal("FOAY0001", code(() => SimpleArrayItem.EMPTY_ARRAY.put(0, Int64Value.ZERO)));
            // getIfPresent gives null where get throws.
            Assert.Null(array.getIfPresent(3));
            Assert.Equal(3L, ((Int64Value)array.call(null, new Sequence[] { new Int64Value(3) })).longValue());
        }

        [Fact]
        public void UpdatesReturnNewArraysAndLeaveTheOriginalUnchanged()
        {
            // Both implementations must pass the same checks.
            foreach (ArrayItem array in new[] { abc(5), new ImmArray(abc(5)) })
            {
                // Zero-based positions 1 and 3 drop the values 2 and 4.
                IntHashSet drop = new IntHashSet();
                drop.add(3);
                drop.add(1);
                Assert.Equal(new List<long> { 1, 3, 5 }, ints(array.removeSeveral(drop)));
                // The start is inclusive and the end exclusive: members 1 and 2 by position, the
                // values 2 and 3.
                Assert.Equal(new List<long> { 2, 3 }, ints(array.subArray(1, 3)));
                Assert.Equal(new List<long> { 1, 9, 2, 3, 4, 5 }, ints(array.insert(1, new Int64Value(9))));
                Assert.Equal(new List<long> { 1, 2, 3, 4, 5, 1, 2 }, ints(array.concat(abc(2))));
                // put replaces the first member with 0, and remove(4) then drops the 5.
                Assert.Equal(new List<long> { 0, 2, 3, 4 }, ints(array.put(0, Int64Value.ZERO).remove(4)));
                // After all the updates above, the original still holds 1 to 5.
                Assert.Equal(new List<long> { 1, 2, 3, 4, 5 }, ints(array));
            }
        }

        [Fact]
        public void ArrayTypeMatchesByMemberTypeAndAtomizingFlattensMembers()
        {
            ArrayItem array = new SimpleArrayItem(new List<GroundedValue> { Int64Value.PLUS_ONE, new StringValue("x") });
            Assert.True(ArrayItemType.ANY_ARRAY_TYPE.matches(array));
            // Every member must match the member type, so the integer fails string, and atomic
            // accepts both.
            Assert.False(new ArrayItemType(SequenceType.SINGLE_STRING).matches(array));
            Assert.True(new ArrayItemType(SequenceType.SINGLE_ATOMIC).matches(array));
            Assert.Equal(2, array.atomize().getLength());
        }
    }
}
