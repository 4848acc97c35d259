using Saxon.Hej.str;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Xunit;

namespace Saxon.Tests.Value
{
    public class NumericValueTest
    {
        private static string Str(AtomicValue v) => v.getStringValue();

        [Fact]
        public void DoublesCastToStringByMagnitude()
        {
            // Magnitudes from 1e-6 up to, but not including, 1e6 are written without an exponent.
            // Others use an exponent with at least one fraction digit, for example 1.0E6.
            Assert.Equal("1", Str(new DoubleValue(1.0)));
            Assert.Equal("0.1", Str(new DoubleValue(0.1)));
            Assert.Equal("123456.5", Str(new DoubleValue(123456.5)));
            Assert.Equal("0.000001", Str(new DoubleValue(1e-6)));
            Assert.Equal("1.0E6", Str(new DoubleValue(1e6)));
            Assert.Equal("1.5E-7", Str(new DoubleValue(1.5e-7)));
            Assert.Equal("-1.234567890123E20", Str(new DoubleValue(-1.234567890123e20)));
            // Negative zero keeps its sign.
            Assert.Equal("-0", Str(new DoubleValue(-0.0)));
            Assert.Equal("INF", Str(new DoubleValue(double.PositiveInfinity)));
            Assert.Equal("NaN", Str(DoubleValue.NaN));
            // A float prints by its own precision, not by its double expansion.
            Assert.Equal("0.1", Str(new FloatValue(0.1f)));
            // The canonical form always uses an exponent, even for zero.
            Assert.Equal("1.0E0", new DoubleValue(1.0).getCanonicalLexicalRepresentation().ToString());
            Assert.Equal("0.0E0", new DoubleValue(0.0).getCanonicalLexicalRepresentation().ToString());
        }

        [Fact]
        public void DecimalsCastToStringWithoutExponentOrTrailingZeros()
        {
            Assert.Equal("1", Str(Decimal("1.000")));
            // Surrounding whitespace and a leading point are accepted. Trailing zeros and the sign
            // of zero are dropped.
            Assert.Equal("-0.05", Str(Decimal(" -.050 ")));
            Assert.Equal("12300", Str(Decimal("12300")));
            Assert.Equal("0", Str(Decimal("-0.0")));
            // 22 significant digits survive, which is more than a double holds.
            Assert.Equal("1000000000000000000000.5", Str(Decimal("1000000000000000000000.5")));
        }

        private static NumericValue Decimal(string s) => (NumericValue)BigDecimalValue.makeDecimalValue(s, true).asAtomic();

        [Fact]
        public void ValuesOfDifferentNumericTypesCompareAndHashByValue()
        {
            NumericValue one = Int64Value.makeIntegerValue(1);
            Assert.True(one.Equals(new DoubleValue(1.0)));
            // Values that are equal across numeric types must also have equal hashes.
            Assert.Equal(one.GetHashCode(), new DoubleValue(1.0).GetHashCode());
            Assert.True(Decimal("0.5").Equals(new FloatValue(0.5f)));
            Assert.Equal(Decimal("0.5").GetHashCode(), new FloatValue(0.5f).GetHashCode());
            // 10^30 is larger than long.MaxValue, about 9.22e18.
            Assert.True(IntegerValue.makeIntegerValue(System.Numerics.BigInteger.Pow(10, 30)).compareTo(new Int64Value(long.MaxValue)) > 0);
            // Decimals compare exactly, even at the 20th digit.
            Assert.True(Decimal("0.1").compareTo(Decimal("0.10000000000000000001")) < 0);
            Assert.False(DoubleValue.NaN.Equals(one));
        }
    }
}
