using System.Globalization;
using Saxon.Hej.functions;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Saxon.Hej.str;
using Singulink.Numerics;
using Xunit;

namespace Saxon.Tests.Number
{
    public class FormatNumberSubPictureTest
    {
        private static string Dec(string value, string picture) =>
            Fmt(new BigDecimalValue(BigDecimal.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture)), picture);

        private static string Fmt(NumericValue value, string picture) =>
            FormatNumber.formatNumber(value, StringView.of(picture), new DecimalSymbols()).ToString();

        [Fact]
        public void RoundsHalfToEvenAndPadsIntegerAndFractionParts()
        {
            Assert.Equal("12,345.60", Dec("12345.6", "#,###.00"));
            Assert.Equal("1,234.57", Dec("1234.5678", "#,##0.00"));
            // 2.5 and 3.5 round half to even, giving 2 and 4; "000" pads -6 to -006; for 0.5 a
            // mandatory integer digit gives "0.5", and a picture without one gives ".5".
            Assert.Equal("2 4 -006 0.5 .5", string.Join(" ", Dec("2.5", "0"), Dec("3.5", "0"), Dec("-6", "000"), Dec("0.5", "0.#"), Dec("0.5", "#.#")));
            Assert.Equal("1,000,000", Fmt(new DoubleValue(1e6), "#,###"));
            Assert.Equal("7", Fmt(new Int64Value(7), "#"));
        }

        [Fact]
        public void GroupsRegularlyOnlyWhenPositionsAreMultiplesOfTheFirst()
        {
            // Separators sit at 2 and 4 digits, both multiples of 2, so grouping repeats every 2
            // digits across the whole number.
            Assert.Equal("1,23,45,67,89", Dec("123456789", "#,##,##"));
            // Separators at 3 and 5 digits are not multiples of 3, so only those two are placed
            // and 1234 stays ungrouped.
            Assert.Equal("1234,56,789", Dec("123456789", "#,##,###"));
            // A separator in the fraction part splits after three fractional digits.
            Assert.Equal("1.234,56", Dec("1.23456", "0.000,00"));
        }

        [Fact]
        public void ScalesForPercentPerMilleAndExponent()
        {
            // Percent scales by 100 and per-mille by 1000: 0.14 gives 14, and 0.0123 gives 12.3.
            Assert.Equal("14%", Dec("0.14", "01%"));
            Assert.Equal("12.3\u2030", Dec("0.0123", "0.0\u2030"));
            // Two integer digits in the mantissa: 1234.5678 becomes 12.345678e2, rounded to
            // 12.346.
            Assert.Equal("12.346e2", Dec("1234.5678", "00.000e0"));
            Assert.Equal("2.3e-1 0.23e0 .23e0 1.2e4", string.Join(" ", Dec("0.234", "0.0e0"), Dec("0.234", "#.00e0"), Dec("0.234", ".00e0"), Dec("12300", "0.0e0")));
        }

        [Fact]
        public void UsesTheNegativeSubPictureAndSpecialValues()
        {
            Assert.Equal("(1)", Dec("-1", "#;(#)"));
            Assert.Equal("NaN", Fmt(new DoubleValue(double.NaN), "0"));
            // A null value formats as NaN.
            Assert.Equal("NaN", Fmt(null, "0"));
            Assert.Equal("-Infinity%", Fmt(new DoubleValue(double.NegativeInfinity), "#%"));
            Assert.Equal("-0", Fmt(new DoubleValue(-0.0), "0"));
            // A decimal with exponent 400, beyond double range, is still written out digit for
            // digit.
            Assert.Equal("1" + new string('0', 400), Dec("1e400", "0"));
        }

        [Fact]
        public void RejectsBadPicturesWithFODF1310()
        {
            foreach (string picture in new[] { "#.#.#", "#,.#", "0#", "0.#0", "%#%", "#;#;#", "0e0%", "abc", "#,,#", "#,", "# #", ".", ".e0" })
            {
                XPathException e = Assert.Throws<XPathException>(() => Dec("1", picture));
                Assert.Equal("FODF1310", e.getErrorCodeQName().getLocalPart());
            }
        }
    }
}
