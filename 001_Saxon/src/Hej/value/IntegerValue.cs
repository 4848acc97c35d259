namespace Saxon.Hej.value
{
    using System;
    using System.Numerics;
    using Saxon.Hej.str;
    using Saxon.Hej.type;
    using Singulink.Numerics;

    /// <summary>An xs:integer value (or one of a built-in or user subtype): an Int64Value when it fits a long, else a BigIntegerValue.</summary>
    public abstract class IntegerValue : DecimalValue
    {
        /// <summary>
        /// 2^64, so two64 - 1 = 18446744073709551615 is the greatest xs:unsignedLong.
        /// </summary>
        private static readonly BigInteger two64 = BigInteger.One << 64;

        public abstract BigInteger asBigInteger();

        public override BuiltInAtomicType getPrimitiveType() => BuiltInAtomicType.INTEGER;

        public override BigDecimal getDecimalValue() => asBigInteger();

        public override bool isWholeNumber() => true;

        public override NumericValue floor() => this;

        public override NumericValue ceiling() => this;

        public override NumericValue round(int scale)
        {
            // A non-negative scale cannot change an integer.
            if (scale >= 0)
            {
                return this;
            }
            // A negative scale rounds to tens, hundreds and so on, with ties going upward. For
            // example, 1250 at -2 gives 1300, and -1250 gives -1200.
            BigDecimal rounded = BigDecimal.Round(new BigDecimal(asBigInteger(), 0), scale, RoundingMode.MidpointToPositiveInfinity);
            return makeIntegerValue((BigInteger)rounded);
        }

        public static IntegerValue makeIntegerValue(BigInteger value)
        {
            // Keeps the representation canonical: any value that fits a long becomes an
            // Int64Value, never a BigIntegerValue.
            return value >= long.MinValue && value <= long.MaxValue ? new Int64Value((long)value) : (IntegerValue)new BigIntegerValue(value);
        }

        public static Int64Value makeIntegerValue(long value) => new Int64Value(value);

        /// <summary>Parse xs:integer lexical form: optional sign and digits, whitespace ignored. A ValidationFailure if invalid.</summary>
        public static ConversionResult stringToInteger(UnicodeString input)
        {
            string s = Whitespace.trim(input).ToString();
            // One optional sign. A string that is empty or only a sign is rejected next.
            int start = s.Length > 0 && (s[0] == '+' || s[0] == '-') ? 1 : 0;
            if (start == s.Length)
            {
                return new ValidationFailure("Cannot convert zero-length string to an integer");
            }
            for (int i = start; i < s.Length; i++)
            {
                // Only ASCII digits are allowed after the sign, with no decimal point and no inner
                // whitespace.
                if (s[i] < '0' || s[i] > '9')
                {
                    return new ValidationFailure("Cannot convert string " + Hej.trans.Err.wrap(s, Hej.trans.Err.VALUE) + " to an integer");
                }
            }
            // Any 18 digits are below long.MaxValue (about 9.22e18), so long.Parse cannot
            // overflow. Longer inputs use BigInteger, and makeIntegerValue narrows them back where
            // they fit.
            if (s.Length - start <= 18)
            {
                return new Int64Value(long.Parse(s, System.Globalization.CultureInfo.InvariantCulture));
            }
            return makeIntegerValue(BigInteger.Parse(s, System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>The integer part of a double; FOCA0002 for NaN and infinities.</summary>
        public static ConversionResult fromDouble(double value)
        {
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                ValidationFailure f = new ValidationFailure("Cannot convert double " + value + " to an integer");
                f.setErrorCode("FOCA0002");
                return f;
            }
            // Truncates toward zero, for example -2.7 becomes -2.
            double t = Math.Truncate(value);
            // These bounds lie just inside the long range, so the cast cannot overflow. Larger
            // magnitudes go through BigInteger.
            if (t > -9.2e18 && t < 9.2e18)
            {
                return new Int64Value((long)t);
            }
            return makeIntegerValue(new BigInteger(t));
        }

        /// <summary>True if the value is within the range of the given built-in integer type.</summary>
        public static bool checkRange(long value, BuiltInAtomicType type) => checkBigRange(value, type);

        public static bool checkBigRange(BigInteger value, BuiltInAtomicType type)
        {
            // A null bound means that side has no limit. Types not listed below, such as
            // xs:integer, accept every value.
            IntegerValue min = getMinInclusive(type);
            IntegerValue max = getMaxInclusive(type);
            return (min == null || value >= min.asBigInteger()) && (max == null || value <= max.asBigInteger());
        }

        /// <summary>The least value of a built-in integer type, or null if it has none.</summary>
        public static IntegerValue getMinInclusive(BuiltInAtomicType type)
        {
            // xs:nonPositiveInteger and xs:negativeInteger have no lower bound and fall to null. A
            // new object is made on each call.
            switch (type.getFingerprint())
            {
                case Hej.om.StandardNames.XS_LONG: return new Int64Value(long.MinValue);
                case Hej.om.StandardNames.XS_INT: return new Int64Value(int.MinValue);
                case Hej.om.StandardNames.XS_SHORT: return new Int64Value(short.MinValue);
                case Hej.om.StandardNames.XS_BYTE: return new Int64Value(sbyte.MinValue);
                case Hej.om.StandardNames.XS_NON_NEGATIVE_INTEGER:
                case Hej.om.StandardNames.XS_UNSIGNED_LONG:
                case Hej.om.StandardNames.XS_UNSIGNED_INT:
                case Hej.om.StandardNames.XS_UNSIGNED_SHORT:
                case Hej.om.StandardNames.XS_UNSIGNED_BYTE: return new Int64Value(0);
                case Hej.om.StandardNames.XS_POSITIVE_INTEGER: return new Int64Value(1);
                default: return null;
            }
        }

        /// <summary>The greatest value of a built-in integer type, or null if it has none.</summary>
        public static IntegerValue getMaxInclusive(BuiltInAtomicType type)
        {
            switch (type.getFingerprint())
            {
                case Hej.om.StandardNames.XS_LONG: return new Int64Value(long.MaxValue);
                case Hej.om.StandardNames.XS_INT: return new Int64Value(int.MaxValue);
                case Hej.om.StandardNames.XS_SHORT: return new Int64Value(short.MaxValue);
                case Hej.om.StandardNames.XS_BYTE: return new Int64Value(sbyte.MaxValue);
                // 2^64 - 1 exceeds long.MaxValue, so this bound is a BigIntegerValue.
                case Hej.om.StandardNames.XS_UNSIGNED_LONG: return makeIntegerValue(two64 - 1);
                case Hej.om.StandardNames.XS_UNSIGNED_INT: return new Int64Value(uint.MaxValue);
                case Hej.om.StandardNames.XS_UNSIGNED_SHORT: return new Int64Value(ushort.MaxValue);
                case Hej.om.StandardNames.XS_UNSIGNED_BYTE: return new Int64Value(byte.MaxValue);
                // The unsigned types and xs:nonNegativeInteger and xs:positiveInteger have no
                // upper bound here except those listed above.
                case Hej.om.StandardNames.XS_NON_POSITIVE_INTEGER: return new Int64Value(0);
                case Hej.om.StandardNames.XS_NEGATIVE_INTEGER: return new Int64Value(-1);
                default: return null;
            }
        }
    }
}
