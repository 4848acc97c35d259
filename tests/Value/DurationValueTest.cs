using System;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Xunit;

namespace Saxon.Tests.Value
{
    public class DurationValueTest
    {
        /// <summary>
        /// Returns only the local part of the error code.
        /// </summary>
        private static string Code(Action a) => Assert.ThrowsAny<XPathException>(a).getErrorCodeQName().getLocalPart();
        private static DurationValue D(string s) => DurationValue.parseDuration(s);
        private static DayTimeDurationValue DTD(string s) => DayTimeDurationValue.parseDayTimeDuration(s);
        private static YearMonthDurationValue YMD(string s) => YearMonthDurationValue.parseYearMonthDuration(s);

        [Fact]
        public void ParsesToCanonicalForms()
        {
            // Trailing fractional zeros are dropped, and hours, months and zeros are normalised.
            // For example, PT36H becomes P1DT12H and -P0Y becomes PT0S.
            Assert.Equal("P1Y2M3DT4H5M6.78S", D("P1Y2M3DT4H5M6.780S").getStringValue());
            Assert.Equal("P1DT12H", D("PT36H").getStringValue());
            Assert.Equal("-P2Y", D("-P24M").getStringValue());
            Assert.Equal("PT0S", D("-P0Y").getStringValue());
            // A zero yearMonthDuration is written P0M.
            Assert.Equal("P0M", YMD("P0Y").getStringValue());
            // The sign applies to every field. The months field is -2, not -14, and 6.7 seconds
            // gives -700000000 nanoseconds.
            Assert.Equal(-2, D("-P1Y2M3DT4H5M6.7S").getMonths());
            Assert.Equal(-700000000, D("-P1Y2M3DT4H5M6.7S").getNanoseconds());
        }

        [Fact]
        public void RejectsBadFormsWithTheirErrorCodes()
        {
            // Rejected forms: P with nothing after it, T with nothing after it, a fractional year,
            // fields out of order, a decimal point with no digits, a missing P, and an inner sign.
            foreach (string s in new[] { "P", "PT", "P1DT", "P1.5Y", "P1M1Y", "PT1.S", "1Y", "P-1Y" })
            {
                Assert.Equal("FORG0001", Code(() => D(s)));
            }
            Assert.Equal("FORG0001", Code(() => DTD("P1Y")));
            Assert.Equal("FORG0001", Code(() => YMD("P1Y2D")));
            // A year count too large gives FODT0002.
            Assert.Equal("FODT0002", Code(() => D("P99999999999999999Y")));
        }

        [Fact]
        public void ComparesAcrossSubtypesByMonthsAndSeconds()
        {
            // Durations are equal when both their months and their seconds match, whatever the
            // subtype. P1M is not P30D.
            Assert.True(DTD("PT0S").Equals(YMD("P0M")));
            Assert.True(D("P1Y").Equals(D("P12M")));
            Assert.True(D("PT24H").Equals(D("P1D")));
            Assert.False(D("P1M").Equals(D("P30D")));
            Assert.Equal(-1, DTD("-PT1S").compareTo(DTD("PT0.5S")));
            // Plain xs:duration has no ordering.
            Assert.Equal("XPTY0004", Code(() => D("P1Y").compareTo(D("P1Y"))));
        }

        [Fact]
        public void MultipliesAndDividesWithRoundingAndErrors()
        {
            DayTimeDurationValue d = DTD("PT2H10M");
            // 130 minutes * 2.1 = 273 minutes, which is PT4H33M.
            Assert.Equal("PT4H33M", d.multiply(2.1).getStringValue());
            // 7800 s / 2.1 = 3714.2857142857… s, written rounded to nanoseconds.
            Assert.Equal("PT1H1M54.285714286S", d.divide(2.1).getStringValue());
            // Dividing by -INF gives zero.
            Assert.Equal("PT0S", d.divide(double.NegativeInfinity).getStringValue());
            Assert.Equal("2.5", DTD("PT5H").divide(DTD("PT2H")).ToString());
            Assert.Equal("-P1DT1S", DTD("-P1D").add(DTD("-PT1S")).getStringValue());
            YearMonthDurationValue y = YMD("P2Y11M");
            // Months are rounded half towards +infinity. 35 * 2.3 = 80.5 rounds to 81 (P6Y9M), 35
            // / 1.5 = 23.3 rounds to 23, and -35 * 0.5 = -17.5 rounds to -17.
            Assert.Equal("P6Y9M", y.multiply(2.3).getStringValue());
            Assert.Equal("P1Y11M", y.divide(1.5).getStringValue());
            Assert.Equal("-P1Y5M", y.negate().multiply(0.5).getStringValue());
            // 40 months / -16 months = -2.5.
            Assert.Equal("-2.5", YMD("P3Y4M").divide(YMD("-P1Y4M")).ToString());
            // NaN gives FOCA0005. Dividing by 0 or multiplying by INF gives the overflow code
            // FODT0002. Dividing by a zero duration gives FOAR0001.
            Assert.Equal("FOCA0005", Code(() => d.multiply(double.NaN)));
            Assert.Equal("FODT0002", Code(() => d.divide(0)));
            Assert.Equal("FODT0002", Code(() => y.multiply(double.PositiveInfinity)));
            Assert.Equal("FOAR0001", Code(() => d.divide(DTD("PT0S"))));
        }
    }
}
