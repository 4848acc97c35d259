using System;
using Saxon.Ejava.util;
using Xunit;

namespace Saxon.Tests
{
    public class ArraysTest
    {
        [Fact]
        public void CopiesPadOrTruncateAndListsWriteThroughWithFixedSize()
        {
            int[] a = { 1, 2, 3 };
            Assert.Equal(new[] { 1, 2, 3, 0, 0 }, Arrays.copyOf(a, 5));
            Assert.Equal(new[] { 1 }, Arrays.copyOf(a, 1));
            var list = Arrays.asList(a);
            list[0] = 9;
            Assert.Equal(9, a[0]);
            Assert.Throws<NotSupportedException>(() => list.Add(4));
            Assert.True(Arrays.Equals(new[] { "x", "y" }, new[] { "x", "y" }));
            Assert.False(Arrays.Equals(new[] { "x" }, null));
            Assert.True(Arrays.Equals<string>(null, null));
        }

        [Fact]
        public void BinarySearchComparesCodeUnitsAndReportsInsertionPoint()
        {
            string[] allowed = { "ID", "Name", "id", "name" };
            Assert.Equal(2, Arrays.binarySearch(allowed, "id"));
            Assert.Equal(-3, Arrays.binarySearch(allowed, "final"));
            Assert.Equal(-1, Arrays.binarySearch(allowed, "A"));
        }
    }
}
