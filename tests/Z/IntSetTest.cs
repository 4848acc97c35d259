using System.Collections.Generic;
using Saxon.Ejava.lang;
using Saxon.Hej.z;
using Xunit;

namespace Saxon.Tests.Z
{
    public class IntSetTest
    {
        /// <summary>
        /// Sorted so that assertions don't depend on each set's iteration order.
        /// </summary>
        private static List<int> members(IntSet set)
        {
            List<int> result = new List<int>();
            IntIterator it = set.iterator();
            while (it.hasNext())
            {
                result.Add(it.next());
            }
            result.Sort();
            return result;
        }

        [Fact]
        public void RangeSetMergesRunsAndEqualsOtherSetsWithTheSameMembers()
        {
            IntRangeSet ranges = new IntRangeSet();
            // Values arrive out of order and must still merge into the runs 1-3 and 5-7; each add
            // reports true because each value is new.
            foreach (int v in new[] { 5, 1, 3, 2, 7, 6 })
            {
                Assert.True(ranges.add(v));
            }
            // Re-adding a member reports false and leaves the size at 6.
            Assert.False(ranges.add(2));
            Assert.Equal(6, ranges.size());
            Assert.False(ranges.contains(4));
            // 4 fills the gap, joining both runs into 1-7.
            Assert.True(ranges.add(4));
            Assert.Equal(new List<int> { 1, 2, 3, 4, 5, 6, 7 }, members(ranges));
            IntHashSet hashed = new IntHashSet();
            for (int v = 7; v >= 1; v--)
            {
                hashed.add(v);
            }
            // Looking up with hashed finds the entry keyed by ranges, so equality and hash code
            // depend on members, not on the implementation.
            Dictionary<IntSet, string> byMembers = new Dictionary<IntSet, string> { [ranges] = "found" };
            Assert.Equal("found", byMembers[hashed]);
            Assert.NotEqual<IntSet>(ranges, new IntSingletonSet(1));
        }

        [Fact]
        public void UnionIntersectAcrossImplementations()
        {
            // Values go in ascending order; adding one below the last throws
            // IllegalArgumentException, as checked at the end.
            MonotonicIntSet mono = new MonotonicIntSet();
            mono.add(1);
            mono.add(4);
            mono.add(9);
            IntArraySet array = new IntArraySet();
            array.add(9);
            array.add(2);
            array.add(4);
            Assert.Equal(new List<int> { 1, 2, 4, 9 }, members(mono.union(array)));
            Assert.Equal(new List<int> { 4, 9 }, members(array.intersect(mono)));
            Assert.True(mono.intersects(array));
            Assert.False(mono.intersects(new IntSingletonSet(2)));
            // A union with the empty set equals the original.
            Assert.Equal(mono, mono.union(IntEmptySet.getInstance()));
            Assert.True(mono.intersect(IntEmptySet.getInstance()).isEmpty());
            // The copy is independent: adding 3 to it leaves mono unchanged.
            IntSet copy = mono.copy();
            copy.add(3);
            Assert.False(mono.contains(3));
            Assert.Equal(new List<int> { 1, 4, 9 }, members(new IntArraySet(mono)));
            Assert.Throws<IllegalArgumentException>(() => mono.add(2));
            // Adding to a singleton set is unsupported.
            Assert.Throws<UnsupportedOperationException>(() => new IntSingletonSet(1).add(2));
        }

        [Fact]
        public void MapsReportMissingKeysAndReplacedValues()
        {
            IntToIntMap small = new IntToIntArrayMap(1);
            small.put(10, 0);
            small.put(20, 1);
            // Putting an existing key replaces its value without adding an entry, so the size
            // stays 2.
            small.put(10, 2);
            Assert.Equal(2, small.size());
            Assert.Equal(2, small.get(10));
            // A missing key yields the map's default value.
            Assert.Equal(small.getDefaultValue(), small.get(30));
            IntHashMap<string> map = new IntHashMap<string>(1);
            // put returns the previous value, or null for a new key.
            Assert.Null(map.put(1, "a"));
            Assert.Equal("a", map.put(1, "b"));
            map.put(2, "c");
            Assert.Equal("b", map.get(1));
            Assert.Null(map.get(3));
            // remove reports true when the key was present.
            Assert.True(map.remove(2));
            Assert.Equal(new List<int> { 1 }, members(map.keySet()));
        }
    }
}
