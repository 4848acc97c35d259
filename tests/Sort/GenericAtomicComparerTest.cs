using System;
using Saxon.Hej.expr.sort;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Singulink.Numerics;
using Xunit;

namespace Saxon.Tests.Sort
{
    public class GenericAtomicComparerTest
    {
        private static string Code(Action a) => Assert.ThrowsAny<XPathException>(a).getErrorCodeQName().getLocalPart();
        private static readonly DecimalValue Tenth = (DecimalValue)BigDecimalValue.makeDecimalValue("0.1", true);

        [Fact]
        public void NumbersCompareAcrossTypesAsDoublesBefore40AndExactlyFrom40()
        {
            // The second argument is the language version. The third is the implicit timezone in
            // minutes.
            var v31 = new GenericAtomicComparer(null, 31, 0);
            var v40 = new GenericAtomicComparer(null, 40, 0);
            Assert.True(v31.comparesEqual(Int64Value.makeIntegerValue(3), new DoubleValue(3.0)));
            // Under 3.1 the decimal is converted to double, so 0.1 equals 0.1. Under 4.0 the
            // comparison is exact, and double 0.1 is slightly above one tenth, so the decimal is
            // less.
            Assert.True(v31.comparesEqual(Tenth, new DoubleValue(0.1)));
            Assert.False(v40.comparesEqual(Tenth, new DoubleValue(0.1)));
            Assert.True(v40.compareAtomicValues(Tenth, new DoubleValue(0.1)) < 0);
            // Infinity must still rank above the largest integer.
            Assert.True(v40.compareAtomicValues(new FloatValue(float.PositiveInfinity), Int64Value.makeIntegerValue(long.MaxValue)) > 0);
            Assert.True(v40.comparesEqual(Int64Value.makeIntegerValue(2), new FloatValue(2f)));
        }

        [Fact]
        public void NaNSortsFirstButEqualsNothing()
        {
            var c = new GenericAtomicComparer(null, 31, 0);
            // For ordering, NaN sorts before -INF and ties with any other NaN (0), but
            // comparesEqual is false even for NaN with itself.
            Assert.True(c.compareAtomicValues(DoubleValue.NaN, new DoubleValue(double.NegativeInfinity)) < 0);
            Assert.True(c.compareAtomicValues(Int64Value.makeIntegerValue(0), new FloatValue(float.NaN)) > 0);
            Assert.Equal(0, c.compareAtomicValues(DoubleValue.NaN, new FloatValue(float.NaN)));
            Assert.False(c.comparesEqual(DoubleValue.NaN, DoubleValue.NaN));
        }

        [Fact]
        public void StringsUntypedAndUrisCompareAsStringsOtherPairsAreIncomparable()
        {
            var c = new GenericAtomicComparer(null, 31, 0);
            // untypedAtomic and anyURI compare as strings. A string against a number is XPTY0004.
            Assert.True(c.comparesEqual(new UntypedAtomicValue(StringView.tidy("a")), new AnyURIValue(StringView.tidy("a"))));
            Assert.Equal("XPTY0004", Code(() => c.comparesEqual(new StringValue("1"), Int64Value.makeIntegerValue(1))));
            Assert.Equal("XPTY0004", Code(() => c.compareAtomicValues(BooleanValue.TRUE, Int64Value.makeIntegerValue(1))));
            // Zero durations of the two subtypes are equal, but ordering a year-month duration
            // against a day-time duration gives XPTY0004.
            Assert.True(c.comparesEqual(YearMonthDurationValue.parseYearMonthDuration("P0Y"), DayTimeDurationValue.parseDayTimeDuration("PT0S")));
            Assert.Equal("XPTY0004", Code(() => c.compareAtomicValues(YearMonthDurationValue.parseYearMonthDuration("P1Y"), DayTimeDurationValue.parseDayTimeDuration("PT1S"))));
        }

        [Fact]
        public void DateTimesWithoutTimezoneUseTheImplicitOneOrFailWithoutIt()
        {
            var noTz = DateTimeValue.parseDateTime("2024-01-01T12:00:00");
            var utc = DateTimeValue.parseDateTime("2024-01-01T10:00:00Z");
            // With an implicit +120 minutes, 12:00 is 10:00Z, so the two are equal. With 0, it is
            // 12:00Z, which is later.
            Assert.True(new GenericAtomicComparer(null, 31, 120).comparesEqual(noTz, utc));
            Assert.True(new GenericAtomicComparer(null, 31, 0).compareAtomicValues(noTz, utc) > 0);
            // With no implicit timezone, a value without a timezone cannot be compared.
            Assert.Throws<NoDynamicContextException>(() => new GenericAtomicComparer(null, 31, CalendarValue.MISSING_TIMEZONE).compareAtomicValues(noTz, utc));
        }

        [Fact]
        public void DescendingReversesOrderButNotEquality()
        {
            var d = new DescendingComparer(new GenericAtomicComparer(null, 31, 0));
            Assert.True(d.compareAtomicValues(new StringValue("a"), new StringValue("b")) > 0);
            Assert.True(d.comparesEqual(new StringValue("a"), new StringValue("a")));
            // The saved form prefixes DESC to the wrapped comparer's form, and the null collator
            // is saved as the codepoint collation URI.
            Assert.Equal("DESC|GAC|http://www.w3.org/2005/xpath-functions/collation/codepoint", d.save());
        }
    }
}
