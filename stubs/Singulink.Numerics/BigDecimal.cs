// Stand-in for the Singulink.Numerics package, which no registry serves here: an exact decimal
// number of any size, held as a BigInteger mantissa times a power of ten.
using System;
using System.Globalization;
using System.Numerics;

namespace Singulink.Numerics
{
    /// <summary>
    /// An arbitrary-precision decimal: <see cref="Mantissa"/> × 10^<see cref="Exponent"/>, kept with
    /// no trailing zeros in the mantissa (zero has exponent 0), so equal values have equal fields.
    /// Addition, subtraction, multiplication and parsing are exact.
    /// </summary>
    public readonly struct BigDecimal : IComparable<BigDecimal>, IEquatable<BigDecimal>, IComparable
    {
        private const int DivisionPrecision = 50;
        private const int DoubleDigits = 17;

        public static BigDecimal One => new BigDecimal(BigInteger.One, 0);

        public BigInteger Mantissa { get; }
        public int Exponent { get; }

        public BigDecimal(BigInteger mantissa, int exponent)
        {
            if (mantissa.IsZero)
            {
                exponent = 0;
            }
            else
            {
                while (true)
                {
                    BigInteger q = BigInteger.DivRem(mantissa, 10, out BigInteger r);
                    if (!r.IsZero)
                    {
                        break;
                    }
                    mantissa = q;
                    exponent = checked(exponent + 1);
                }
            }
            Mantissa = mantissa;
            Exponent = exponent;
        }

        public int Sign => Mantissa.Sign;
        public bool IsZero => Mantissa.IsZero;

        /// <summary>The number of significant digits (1 for zero).</summary>
        public int Precision => DigitCount(Mantissa);

        /// <summary>The number of digits after the decimal point.</summary>
        public int DecimalPlaces => Exponent < 0 ? -Exponent : 0;

        public static BigDecimal Pow10(int exponent) => new BigDecimal(BigInteger.One, exponent);

        public static implicit operator BigDecimal(long value) => new BigDecimal(value, 0);
        public static implicit operator BigDecimal(BigInteger value) => new BigDecimal(value, 0);

        public static implicit operator BigDecimal(decimal value)
        {
            int[] bits = decimal.GetBits(value);
            var magnitude = new BigInteger((uint)bits[0]) | (new BigInteger((uint)bits[1]) << 32) |
                            (new BigInteger((uint)bits[2]) << 64);
            int scale = (bits[3] >> 16) & 0xFF;
            return new BigDecimal(bits[3] < 0 ? -magnitude : magnitude, -scale);
        }

        /// <summary>Truncates toward zero.</summary>
        public static explicit operator BigInteger(BigDecimal value)
        {
            return value.Exponent >= 0
                ? value.Mantissa * BigInteger.Pow(10, value.Exponent)
                : BigInteger.Divide(value.Mantissa, BigInteger.Pow(10, -value.Exponent));
        }

        /// <summary>Truncates toward zero; throws OverflowException when out of range.</summary>
        public static explicit operator long(BigDecimal value) => (long)(BigInteger)value;

        /// <summary>Truncates toward zero; throws OverflowException when out of range.</summary>
        public static explicit operator int(BigDecimal value) => (int)(BigInteger)value;

        /// <summary>The nearest double (infinity beyond its range).</summary>
        public static explicit operator double(BigDecimal value) =>
            double.Parse(value.ToExponentString(), NumberStyles.Float, CultureInfo.InvariantCulture);

        public static BigDecimal FromDouble(double value, FloatConversion conversion)
        {
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                throw new ArgumentOutOfRangeException(nameof(value), "NaN and infinity have no decimal value");
            }
            if (conversion == FloatConversion.Roundtrip)
            {
                return Parse(value.ToString("R", CultureInfo.InvariantCulture), NumberStyles.Float,
                    CultureInfo.InvariantCulture);
            }
            long bits = BitConverter.DoubleToInt64Bits(value);
            int binaryExponent = (int)((bits >> 52) & 0x7FF);
            long fraction = bits & 0xFFFFFFFFFFFFFL;
            if (binaryExponent == 0)
            {
                binaryExponent = 1;
            }
            else
            {
                fraction |= 1L << 52;
            }
            binaryExponent -= 1075;
            BigInteger mantissa = bits < 0 ? -fraction : fraction;
            BigDecimal exact = binaryExponent >= 0
                ? new BigDecimal(mantissa << binaryExponent, 0)
                : new BigDecimal(mantissa * BigInteger.Pow(5, -binaryExponent), binaryExponent);
            if (conversion == FloatConversion.Truncate && exact.Precision > DoubleDigits)
            {
                return Round(exact, DoubleDigits - exact.Precision - exact.Exponent, RoundingMode.ToZero);
            }
            return exact;
        }

        /// <summary>Rounds to the given number of decimal places (negative: to tens, hundreds, ...).</summary>
        public static BigDecimal Round(BigDecimal value, int decimals, RoundingMode mode)
        {
            if (value.Exponent >= -decimals)
            {
                return value;
            }
            BigInteger divisor = BigInteger.Pow(10, -decimals - value.Exponent);
            return new BigDecimal(RoundQuotient(value.Mantissa, divisor, mode), -decimals);
        }

        public static BigDecimal Floor(BigDecimal value) => Round(value, 0, RoundingMode.ToNegativeInfinity);

        public static BigDecimal Ceiling(BigDecimal value) => Round(value, 0, RoundingMode.ToPositiveInfinity);

        /// <summary>
        /// The quotient rounded to the given number of decimal places; throws DivideByZeroException
        /// when the divisor is zero.
        /// </summary>
        public static BigDecimal Divide(BigDecimal dividend, BigDecimal divisor, int decimals, RoundingMode mode)
        {
            if (divisor.IsZero)
            {
                throw new DivideByZeroException();
            }
            int shift = checked(dividend.Exponent - divisor.Exponent + decimals);
            BigInteger n = dividend.Mantissa, d = divisor.Mantissa;
            if (shift >= 0)
            {
                n *= BigInteger.Pow(10, shift);
            }
            else
            {
                d *= BigInteger.Pow(10, -shift);
            }
            if (d.Sign < 0)
            {
                n = -n;
                d = -d;
            }
            return new BigDecimal(RoundQuotient(n, d, mode), -decimals);
        }

        /// <summary>
        /// The exact quotient when it has a finite decimal expansion; otherwise rounded half-even to
        /// at least 50 significant digits, and to enough places that it never lies on the other side
        /// of a whole number from the exact quotient. Throws DivideByZeroException for a zero divisor.
        /// </summary>
        public static BigDecimal operator /(BigDecimal left, BigDecimal right)
        {
            if (right.IsZero)
            {
                throw new DivideByZeroException();
            }
            BigInteger n = right.Sign < 0 ? -left.Mantissa : left.Mantissa;
            BigInteger d = BigInteger.Abs(right.Mantissa);
            BigInteger gcd = BigInteger.GreatestCommonDivisor(n, d);
            n /= gcd;
            d /= gcd;
            int exponent = checked(left.Exponent - right.Exponent);
            BigInteger rest = d;
            int twos = 0, fives = 0;
            while (rest.IsEven)
            {
                rest >>= 1;
                twos++;
            }
            while ((rest % 5).IsZero)
            {
                rest /= 5;
                fives++;
            }
            if (rest.IsOne)
            {
                int k = Math.Max(twos, fives);
                return new BigDecimal(n * (BigInteger.Pow(10, k) / d), checked(exponent - k));
            }
            int magnitude = DigitCount(n) - DigitCount(d) + exponent;
            int decimals = Math.Max(DivisionPrecision - magnitude, DigitCount(d) + Math.Max(0, -exponent));
            return Divide(new BigDecimal(n, exponent), new BigDecimal(d, 0), decimals, RoundingMode.MidpointToEven);
        }

        public static BigDecimal operator +(BigDecimal left, BigDecimal right)
        {
            int exponent = Math.Min(left.Exponent, right.Exponent);
            return new BigDecimal(Scale(left, exponent) + Scale(right, exponent), exponent);
        }

        public static BigDecimal operator -(BigDecimal left, BigDecimal right) => left + -right;

        public static BigDecimal operator -(BigDecimal value) => new BigDecimal(-value.Mantissa, value.Exponent);

        public static BigDecimal operator *(BigDecimal left, BigDecimal right) =>
            new BigDecimal(left.Mantissa * right.Mantissa, checked(left.Exponent + right.Exponent));

        public static bool operator ==(BigDecimal left, BigDecimal right) => left.Equals(right);
        public static bool operator !=(BigDecimal left, BigDecimal right) => !left.Equals(right);
        public static bool operator <(BigDecimal left, BigDecimal right) => left.CompareTo(right) < 0;
        public static bool operator >(BigDecimal left, BigDecimal right) => left.CompareTo(right) > 0;
        public static bool operator <=(BigDecimal left, BigDecimal right) => left.CompareTo(right) <= 0;
        public static bool operator >=(BigDecimal left, BigDecimal right) => left.CompareTo(right) >= 0;

        public int CompareTo(BigDecimal other)
        {
            if (Sign != other.Sign || Sign == 0)
            {
                return Sign.CompareTo(other.Sign);
            }
            // Same sign: the position of the leading digit decides unless both share it.
            long lead = (long)Precision + Exponent, otherLead = (long)other.Precision + other.Exponent;
            if (lead != otherLead)
            {
                return lead > otherLead ? Sign : -Sign;
            }
            int exponent = Math.Min(Exponent, other.Exponent);
            return Scale(this, exponent).CompareTo(Scale(other, exponent));
        }

        public int CompareTo(object obj)
        {
            if (obj == null)
            {
                return 1;
            }
            if (obj is BigDecimal other)
            {
                return CompareTo(other);
            }
            throw new ArgumentException("Object is not a BigDecimal", nameof(obj));
        }

        public bool Equals(BigDecimal other) => Exponent == other.Exponent && Mantissa.Equals(other.Mantissa);
        public override bool Equals(object obj) => obj is BigDecimal other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(Mantissa, Exponent);

        /// <summary>Plain decimal notation with no exponent and no trailing zeros, e.g. "-1200" or "0.05".</summary>
        public override string ToString()
        {
            string digits = BigInteger.Abs(Mantissa).ToString(CultureInfo.InvariantCulture);
            string sign = Sign < 0 ? "-" : "";
            if (Exponent >= 0)
            {
                return sign + digits + new string('0', Exponent);
            }
            int places = -Exponent;
            if (digits.Length <= places)
            {
                return sign + "0." + new string('0', places - digits.Length) + digits;
            }
            return sign + digits.Substring(0, digits.Length - places) + "." + digits.Substring(digits.Length - places);
        }

        /// <summary>
        /// Parses exactly. Honours the whitespace, sign, decimal point, group separator and exponent
        /// flags of <paramref name="style"/>, with the symbols of <paramref name="provider"/>.
        /// Throws FormatException for text that is not a number.
        /// </summary>
        public static BigDecimal Parse(string s, NumberStyles style, IFormatProvider provider)
        {
            if (s == null)
            {
                throw new ArgumentNullException(nameof(s));
            }
            if (!TryParse(s, style, provider, out BigDecimal result))
            {
                throw new FormatException("Input string was not in a correct format: '" + s + "'");
            }
            return result;
        }

        public static bool TryParse(string s, NumberStyles style, IFormatProvider provider, out BigDecimal result)
        {
            result = default;
            if (s == null)
            {
                return false;
            }
            NumberFormatInfo nfi = NumberFormatInfo.GetInstance(provider);
            int pos = 0, end = s.Length;
            if ((style & NumberStyles.AllowLeadingWhite) != 0)
            {
                while (pos < end && IsWhite(s[pos]))
                {
                    pos++;
                }
            }
            if ((style & NumberStyles.AllowTrailingWhite) != 0)
            {
                while (end > pos && IsWhite(s[end - 1]))
                {
                    end--;
                }
            }
            bool negative = false, signed = false;
            if ((style & NumberStyles.AllowLeadingSign) != 0)
            {
                signed = MatchSign(s, ref pos, end, nfi, out negative, true);
            }
            if (!signed && (style & NumberStyles.AllowTrailingSign) != 0)
            {
                MatchSign(s, ref end, pos, nfi, out negative, false);
            }
            var digits = new System.Text.StringBuilder();
            int fractionDigits = 0;
            bool inFraction = false;
            while (pos < end)
            {
                char c = s[pos];
                if (c >= '0' && c <= '9')
                {
                    digits.Append(c);
                    fractionDigits += inFraction ? 1 : 0;
                    pos++;
                }
                else if (!inFraction && (style & NumberStyles.AllowDecimalPoint) != 0 &&
                         string.CompareOrdinal(s, pos, nfi.NumberDecimalSeparator, 0, nfi.NumberDecimalSeparator.Length) == 0)
                {
                    inFraction = true;
                    pos += nfi.NumberDecimalSeparator.Length;
                }
                else if (!inFraction && digits.Length > 0 && (style & NumberStyles.AllowThousands) != 0 &&
                         string.CompareOrdinal(s, pos, nfi.NumberGroupSeparator, 0, nfi.NumberGroupSeparator.Length) == 0)
                {
                    pos += nfi.NumberGroupSeparator.Length;
                }
                else
                {
                    break;
                }
            }
            if (digits.Length == 0)
            {
                return false;
            }
            long exponent = 0;
            if (pos < end && (s[pos] == 'e' || s[pos] == 'E') && (style & NumberStyles.AllowExponent) != 0)
            {
                pos++;
                bool negativeExponent = false;
                if (pos < end && (s[pos] == '+' || s[pos] == '-'))
                {
                    negativeExponent = s[pos] == '-';
                    pos++;
                }
                int start = pos;
                while (pos < end && s[pos] >= '0' && s[pos] <= '9')
                {
                    if (exponent > int.MaxValue)
                    {
                        return false;
                    }
                    exponent = exponent * 10 + (s[pos++] - '0');
                }
                if (pos == start)
                {
                    return false;
                }
                exponent = negativeExponent ? -exponent : exponent;
            }
            if (pos != end)
            {
                return false;
            }
            exponent -= fractionDigits;
            if (exponent < int.MinValue || exponent > int.MaxValue)
            {
                return false;
            }
            BigInteger mantissa = BigInteger.Parse(digits.ToString(), NumberStyles.None, CultureInfo.InvariantCulture);
            result = new BigDecimal(negative ? -mantissa : mantissa, (int)exponent);
            return true;
        }

        private static bool MatchSign(string s, ref int pos, int limit, NumberFormatInfo nfi, out bool negative, bool leading)
        {
            foreach (string sign in new[] { nfi.NegativeSign, nfi.PositiveSign })
            {
                int at = leading ? pos : pos - sign.Length;
                if (sign.Length > 0 && (leading ? at + sign.Length <= limit : at >= limit) &&
                    string.CompareOrdinal(s, at, sign, 0, sign.Length) == 0)
                {
                    negative = sign == nfi.NegativeSign;
                    pos = leading ? pos + sign.Length : at;
                    return true;
                }
            }
            negative = false;
            return false;
        }

        private static bool IsWhite(char c) => c == ' ' || (c >= '\t' && c <= '\r');

        private string ToExponentString() =>
            Mantissa.ToString(CultureInfo.InvariantCulture) + "E" + Exponent.ToString(CultureInfo.InvariantCulture);

        private static BigInteger Scale(BigDecimal value, int exponent) =>
            value.Mantissa * BigInteger.Pow(10, value.Exponent - exponent);

        private static int DigitCount(BigInteger value) =>
            value.IsZero ? 1 : BigInteger.Abs(value).ToString(CultureInfo.InvariantCulture).Length;

        /// <summary>n / d (d positive) rounded to a whole number by the given mode.</summary>
        private static BigInteger RoundQuotient(BigInteger n, BigInteger d, RoundingMode mode)
        {
            BigInteger q = BigInteger.DivRem(n, d, out BigInteger r);
            if (r.IsZero)
            {
                return q;
            }
            int sign = n.Sign;
            BigInteger away = q + sign;
            switch (mode)
            {
                case RoundingMode.ToZero:
                    return q;
                case RoundingMode.AwayFromZero:
                    return away;
                case RoundingMode.ToPositiveInfinity:
                    return sign > 0 ? away : q;
                case RoundingMode.ToNegativeInfinity:
                    return sign < 0 ? away : q;
            }
            int half = (BigInteger.Abs(r) * 2).CompareTo(d);
            if (half != 0)
            {
                return half < 0 ? q : away;
            }
            switch (mode)
            {
                case RoundingMode.MidpointToEven:
                    return q.IsEven ? q : away;
                case RoundingMode.MidpointAwayFromZero:
                    return away;
                case RoundingMode.MidpointToZero:
                    return q;
                case RoundingMode.MidpointToPositiveInfinity:
                    return sign > 0 ? away : q;
                case RoundingMode.MidpointToNegativeInfinity:
                    return sign < 0 ? away : q;
                default:
                    throw new ArgumentOutOfRangeException(nameof(mode));
            }
        }
    }
}
