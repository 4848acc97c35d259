namespace Saxon.Hej.value
{
    using System.Numerics;
    using Saxon.Ejava.lang;
    using Saxon.Hej.str;
    using Saxon.Hej.type;
    using Singulink.Numerics;

    /// <summary>An xs:decimal value that is not held as an integer: an exact BigDecimal.</summary>
    public class BigDecimalValue : DecimalValue
    {
        private readonly BigDecimal value;

        public BigDecimalValue(BigDecimal value) : this(value, BuiltInAtomicType.DECIMAL) { }

        private BigDecimalValue(BigDecimal value, AtomicType typeLabel)
        {
            this.value = value;
            this.typeLabel = typeLabel;
        }

        /// <summary>
        /// Parse xs:decimal lexical form: optional sign, digits with an optional point (at least one
        /// digit), no exponent; surrounding whitespace ignored. A ValidationFailure if invalid.
        /// </summary>
        public static ConversionResult makeDecimalValue(UnicodeString input, bool validate)
        {
            // xs:decimal allows no exponent; only surrounding whitespace is removed.
            string s = Whitespace.trim(input).ToString();
            int i = 0, n = s.Length;
            bool negative = false;
            if (i < n && (s[i] == '+' || s[i] == '-'))
            {
                negative = s[i] == '-';
                i++;
            }
            // Digits are collected without the point, and scale counts those after it. For
            // example, "-12.50" gives mantissa -1250 and scale 2, that is BigDecimal(-1250, -2) =
            // -12.5.
            global::System.Text.StringBuilder digits = new global::System.Text.StringBuilder(n);
            int scale = 0;
            bool point = false;
            for (; i < n; i++)
            {
                char c = s[i];
                if (c >= '0' && c <= '9')
                {
                    digits.Append(c);
                    if (point)
                    {
                        scale++;
                    }
                }
                else if (c == '.' && !point)
                {
                    // A second point falls through to the invalid-character branch.
                    point = true;
                }
                else
                {
                    // Any other character is rejected, including 'e', so "1e3" is not a decimal.
                    return new ValidationFailure("Cannot convert string " + Hej.trans.Err.wrap(s, Hej.trans.Err.VALUE) + " to xs:decimal: invalid character");
                }
            }
            // Catches "", "+", "-" and ".".
            if (digits.Length == 0)
            {
                return new ValidationFailure("Cannot convert string " + Hej.trans.Err.wrap(s, Hej.trans.Err.VALUE) + " to xs:decimal: no digits");
            }
            BigInteger mantissa = BigInteger.Parse(digits.ToString(), global::System.Globalization.CultureInfo.InvariantCulture);
            return new BigDecimalValue(new BigDecimal(negative ? -mantissa : mantissa, -scale));
        }

        public static ConversionResult makeDecimalValue(string input, bool validate) => makeDecimalValue(StringView.tidy(input), validate);

        /// <summary>The decimal nearest to a double (shortest form that converts back); FOCA0002 for NaN and infinities.</summary>
        public static ConversionResult fromDouble(double d)
        {
            if (double.IsNaN(d) || double.IsInfinity(d))
            {
                ValidationFailure f = new ValidationFailure("Cannot convert double " + d + " to decimal");
                f.setErrorCode("FOCA0002");
                return f;
            }
            // Roundtrip picks the shortest decimal that reads back as the same double: 0.1 gives
            // 0.1, not the exact binary expansion.
            return new BigDecimalValue(BigDecimal.FromDouble(d, FloatConversion.Roundtrip));
        }

        /// <summary>Append the value in decimal notation without exponent or trailing zeros ("0" for zero, "1" for one).</summary>
        public static StringBuilder decimalToString(BigDecimal value, StringBuilder fsb)
        {
            fsb.append(toPlainString(value));
            return fsb;
        }

        /// <summary>
        /// Writes the mantissa's digits and places the point by the exponent. For example, mantissa
        /// 125 with exponent -1 gives "12.5", and mantissa 12 with exponent 2 gives "1200".
        /// </summary>
        internal static string toPlainString(BigDecimal value)
        {
            BigInteger m = BigInteger.Abs(value.Mantissa);
            string digits = m.ToString(global::System.Globalization.CultureInfo.InvariantCulture);
            int exp = value.Exponent;
            string body;
            if (exp >= 0)
            {
                body = value.IsZero ? "0" : digits + new string('0', exp);
            }
            else
            {
                int places = -exp;
                if (digits.Length <= places)
                {
                    // Left-pads with zeros so at least one digit precedes the point: mantissa 5
                    // with exponent -3 becomes "0005", then "0.005".
                    digits = new string('0', places - digits.Length + 1) + digits;
                }
                body = digits.Substring(0, digits.Length - places) + "." + digits.Substring(digits.Length - places);
            }
            // The sign comes from the value because the digits were taken from the absolute
            // mantissa.
            return value.Sign < 0 ? "-" + body : body;
        }

        public override UnicodeString getUnicodeStringValue() => new Twine8(toPlainString(value));

        public override BuiltInAtomicType getPrimitiveType() => BuiltInAtomicType.DECIMAL;

        public override AtomicValue copyAsSubType(AtomicType typeLabel) => new BigDecimalValue(value, typeLabel);

        public override BigDecimal getDecimalValue() => value;

        public override double getDoubleValue() => (double)value;

        public override long longValue() => (long)(BigInteger)value;

        public override int signum() => value.Sign;

        public override bool isWholeNumber() => value.Exponent >= 0;

        /// <summary>
        /// Results of arithmetic are labelled xs:decimal, not with this value's subtype label.
        /// </summary>
        public override NumericValue negate() => new BigDecimalValue(-value);

        public override NumericValue floor() => new BigDecimalValue(BigDecimal.Floor(value));

        public override NumericValue ceiling() => new BigDecimalValue(BigDecimal.Ceiling(value));

        /// <summary>
        /// A non-negative value is returned itself, keeping its type label.
        /// </summary>
        public override NumericValue abs() => value.Sign < 0 ? new BigDecimalValue(-value) : this;

        /// <summary>
        /// Midpoints round towards positive infinity: 2.5 gives 3 and -2.5 gives -2.
        /// </summary>
        public override NumericValue round(int scale) => new BigDecimalValue(BigDecimal.Round(value, scale, RoundingMode.MidpointToPositiveInfinity));
    }
}
