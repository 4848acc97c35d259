using Saxon.Hej.expr.sort;
using Saxon.Hej.value;
using Xunit;

namespace Saxon.Tests.Sort
{
    public class NumericComparer11Test
    {
        [Fact]
        public void CompatibilityComparerReadsStringsAsDoubles()
        {
            // Strings are converted to doubles: they are trimmed, "+INF" becomes infinity, and
            // non-numeric text becomes NaN. NaN sorts lowest and is never equal, not even to the
            // same string.
            var c = NumericComparer11.getInstance();
            Assert.True(c.compareAtomicValues(new StringValue("+INF"), new DoubleValue(1e308)) > 0);
            Assert.True(c.comparesEqual(new StringValue(" 2 "), Int64Value.makeIntegerValue(2)));
            Assert.True(c.compareAtomicValues(new StringValue("abc"), new DoubleValue(double.NegativeInfinity)) < 0);
            Assert.False(c.comparesEqual(new StringValue("abc"), new StringValue("abc")));
        }
    }
}
