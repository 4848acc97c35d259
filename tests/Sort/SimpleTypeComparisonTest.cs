using Saxon.Hej.expr.sort;
using Saxon.Hej.om;
using Saxon.Hej.value;
using Xunit;

namespace Saxon.Tests.Sort
{
    public class SimpleTypeComparisonTest
    {
        private static readonly SimpleTypeComparison C = SimpleTypeComparison.getInstance();
        private static DateTimeValue DT(string s) => DateTimeValue.parseDateTime(s);
        private static DurationValue D(string s) => DurationValue.parseDuration(s);

        [Fact]
        public void EqualityNeedsTheSamePrimitiveTypeAndNaNIsOnlyIdenticalToNaN()
        {
            var dec = (DecimalValue)BigDecimalValue.makeDecimalValue("1.0", true);
            Assert.True(C.equal(Int64Value.makeIntegerValue(1), dec));
            Assert.Equal(C.hash(Int64Value.makeIntegerValue(1)), C.hash(dec));
            Assert.False(C.equal(new FloatValue(1f), new DoubleValue(1.0)));
            Assert.False(C.equal(new StringValue("a"), new AnyURIValue("a")));
            Assert.False(C.equal(DoubleValue.NaN, DoubleValue.NaN));
            Assert.True(C.equalOrIdentical(DoubleValue.NaN, DoubleValue.NaN));
            Assert.True(C.equalOrIdentical(new DoubleValue(0.0), new DoubleValue(-0.0)));
            Assert.Equal(SequenceTool.INDETERMINATE_ORDERING, C.compareItems(DoubleValue.NaN, DoubleValue.NaN));
            Assert.Equal(SequenceTool.INDETERMINATE_ORDERING, C.compareItems(new FloatValue(1f), new DoubleValue(2.0)));
        }

        [Fact]
        public void DurationsAndDateTimesArePartiallyOrdered()
        {
            Assert.Equal(SequenceTool.INDETERMINATE_ORDERING, C.compareItems(D("P1M"), D("P30D")));
            Assert.Equal(-1, C.compareItems(D("P1M"), D("P32D")));
            Assert.Equal(1, C.compareItems(D("P1Y"), D("P11M")));
            Assert.Equal(-1, C.compareItems(DT("2024-01-01T00:00:00"), DT("2024-01-01T20:00:00Z")));
            Assert.Equal(SequenceTool.INDETERMINATE_ORDERING, C.compareItems(DT("2024-01-01T00:00:00"), DT("2024-01-01T05:00:00Z")));
            Assert.Equal(0, C.compareItems(DT("2024-01-01T01:00:00+01:00"), DT("2024-01-01T00:00:00Z")));
        }
    }
}
