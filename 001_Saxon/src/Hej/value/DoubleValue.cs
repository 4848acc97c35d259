namespace Saxon.Hej.value
{
    using System;
    using System.Globalization;
    using Saxon.Hej.str;
    using Saxon.Hej.type;
    using Singulink.Numerics;

    /// <summary>An xs:double value.</summary>
    public sealed class DoubleValue : NumericValue
    {
        public static readonly DoubleValue ZERO = new DoubleValue(0.0);
        public static readonly DoubleValue NaN = new DoubleValue(double.NaN);

        private readonly double value;

        public DoubleValue(double value)
        {
            this.value = value;
            typeLabel = BuiltInAtomicType.DOUBLE;
        }

        private DoubleValue(double value, AtomicType typeLabel)
        {
            this.value = value;
            this.typeLabel = typeLabel;
        }

        public override double getDoubleValue() => value;

        public override BigDecimal getDecimalValue() => ((BigDecimalValue)BigDecimalValue.fromDouble(value).asAtomic()).getDecimalValue();

        public override long longValue() => (long)value;

        public override bool isNaN() => double.IsNaN(value);

        /// <summary>
        /// Math.Sign throws on NaN, so NaN is reported as 0 here.
        /// </summary>
        public override int signum() => double.IsNaN(value) ? 0 : Math.Sign(value);

        /// <summary>
        /// Floor leaves infinities unchanged, so they must be excluded explicitly.
        /// </summary>
        public override bool isWholeNumber() => value == Math.Floor(value) && !double.IsInfinity(value);

        public override NumericValue negate() => new DoubleValue(-value);

        public override NumericValue floor() => new DoubleValue(Math.Floor(value));

        public override NumericValue ceiling() => new DoubleValue(Math.Ceiling(value));

        public override NumericValue abs() => new DoubleValue(Math.Abs(value));

        public override NumericValue round(int scale) => new DoubleValue(roundDouble(value, scale));

        internal static double roundDouble(double value, int scale)
        {
            // NaN, the infinities and both zeros are returned unchanged, which keeps the sign of
            // -0.
            if (double.IsNaN(value) || double.IsInfinity(value) || value == 0)
            {
                return value;
            }
            if (scale == 0)
            {
                // Halves round toward positive infinity: 2.5 gives 3, and -2.5 gives -3+1 = -2.
                double r = Math.Floor(value);
                if (value - r >= 0.5)
                {
                    r += 1;
                }
                // A negative value that rounds to zero gives -0.0, e.g. -0.3 gives -0.0.
                return r == 0 && value < 0 ? -0.0 : r;
            }
            // Other scales round on decimal digits with the same halves-upward rule. The Roundtrip
            // conversion makes 0.125 count as exactly 0.125.
            BigDecimal d = BigDecimal.Round(BigDecimal.FromDouble(value, FloatConversion.Roundtrip), scale, RoundingMode.MidpointToPositiveInfinity);
            double result = (double)d;
            return result == 0 && value < 0 ? -0.0 : result;
        }

        public override UnicodeString getUnicodeStringValue() => new Twine8(formatDouble(value.ToString("R", CultureInfo.InvariantCulture), value, false));

        /// <summary>The XML Schema canonical form: always with an exponent, e.g. 1.0E0, 1.5E-7.</summary>
        public override UnicodeString getCanonicalLexicalRepresentation() =>
            new Twine8(formatDouble(value.ToString("R", CultureInfo.InvariantCulture), value, true));

        public override AtomicValue copyAsSubType(AtomicType typeLabel) => new DoubleValue(value, typeLabel);

        public override BuiltInAtomicType getPrimitiveType() => BuiltInAtomicType.DOUBLE;

        /// <summary>
        /// Format a double or float as XPath casts it to a string: NaN, INF, -INF, 0, -0; plain
        /// decimal notation when 1e-6 &lt;= |v| &lt; 1e6; otherwise d.dddE±n. The digits are the
        /// shortest that convert back to the same value (given in <paramref name="roundTrip"/>).
        /// </summary>
        internal static string formatDouble(string roundTrip, double value, bool alwaysExponent)
        {
            if (double.IsNaN(value))
            {
                return "NaN";
            }
            if (double.IsInfinity(value))
            {
                return value > 0 ? "INF" : "-INF";
            }
            // This also catches -0, because -0 == 0 is true.
            bool negative = value < 0 || (value == 0 && double.IsNegative(value));
            if (value == 0)
            {
                return alwaysExponent ? (negative ? "-0.0E0" : "0.0E0") : (negative ? "-0" : "0");
            }
            string s = roundTrip.TrimStart('-');
            int exp = 0;
            // The "R" form can carry an exponent, e.g. "1.5E-07" gives exp -7 and s "1.5".
            int e = s.IndexOfAny(new[] { 'E', 'e' });
            if (e >= 0)
            {
                exp = int.Parse(s.Substring(e + 1), CultureInfo.InvariantCulture);
                s = s.Substring(0, e);
            }
            int point = s.IndexOf('.');
            string digits = point < 0 ? s : s.Remove(point, 1);
            int intDigits = point < 0 ? s.Length : point;
            int lead = 0;
            // Leading zeros are skipped, keeping at least one digit. For "0.0001", the digits
            // "00001" become "1" with lead 4.
            while (lead < digits.Length - 1 && digits[lead] == '0')
            {
                lead++;
            }
            digits = digits.Substring(lead).TrimEnd('0');
            if (digits.Length == 0)
            {
                digits = "0";
            }
            // This is the power of ten of the first significant digit. "123.45" gives 3-0+0-1 = 2,
            // and "0.0001" gives 1-4+0-1 = -4.
            int decimalExp = intDigits - lead + exp - 1;
            double abs = Math.Abs(value);
            string body;
            if (!alwaysExponent && abs >= 1e-6 && abs < 1e6)
            {
                if (decimalExp >= 0)
                {
                    // Missing integer digits are padded with zeros: 100 has digits "1" and
                    // decimalExp 2, giving "100".
                    body = digits.Length <= decimalExp + 1
                        ? digits + new string('0', decimalExp + 1 - digits.Length)
                        : digits.Substring(0, decimalExp + 1) + "." + digits.Substring(decimalExp + 1);
                }
                else
                {
                    // For example, 0.00012 has decimalExp -4, giving "0." plus three zeros plus
                    // "12".
                    body = "0." + new string('0', -decimalExp - 1) + digits;
                }
            }
            else
            {
                // At least one digit follows the point, so 1e7 gives "1.0E7".
                body = digits.Substring(0, 1) + "." + (digits.Length > 1 ? digits.Substring(1) : "0") +
                       "E" + decimalExp.ToString(CultureInfo.InvariantCulture);
            }
            return negative ? "-" + body : body;
        }
    }
}
