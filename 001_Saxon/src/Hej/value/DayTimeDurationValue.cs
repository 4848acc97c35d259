using System;
using System.Numerics;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Singulink.Numerics;

namespace Saxon.Hej.value
{
    /// <summary>An xs:dayTimeDuration value: days, hours, minutes and seconds only.</summary>
    public class DayTimeDurationValue : DurationValue
    {
        /// <summary>
        /// Months are always zero for this subtype; the whole length is kept in seconds and
        /// nanoseconds.
        /// </summary>
        public DayTimeDurationValue(bool negative, long seconds, int nanoseconds) : base(negative, 0, seconds, nanoseconds)
        {
            typeLabel = BuiltInAtomicType.DAY_TIME_DURATION;
        }

        /// <summary>Parses the lexical form of an xs:dayTimeDuration.</summary>
        public static DayTimeDurationValue parseDayTimeDuration(string s)
        {
            long[] p = parse(s, "xs:dayTimeDuration", false, true);
            return new DayTimeDurationValue(p[0] != 0, p[2], (int)p[3]);
        }

        public static DayTimeDurationValue fromMilliseconds(long milliseconds)
        {
            // Division and remainder truncate toward zero, so both parts share the sign of the
            // input. For example, -1500 ms gives -1 s and -500000000 ns, which sum to -1.5 s.
            return fromSecondsAndNanos(milliseconds / 1000, milliseconds % 1000 * 1000000);
        }

        /// <summary>The duration of the given seconds plus nanoseconds, either of any sign.</summary>
        internal static DayTimeDurationValue fromSecondsAndNanos(long seconds, long nanos)
        {
            // BigInteger avoids long overflow, since any seconds beyond about 9.2e9 would overflow
            // when multiplied by 1e9.
            return fromNanoseconds(new BigInteger(seconds) * 1000000000 + nanos);
        }

        private static DayTimeDurationValue fromNanoseconds(BigInteger nanos)
        {
            BigInteger abs = BigInteger.Abs(nanos);
            BigInteger secs = BigInteger.DivRem(abs, 1000000000, out BigInteger rem);
            // The magnitude is split and the sign kept apart. Seconds must fit a long, otherwise
            // FODT0002; the remainder is below 1e9, so it fits an int.
            if (secs > long.MaxValue)
            {
                throw new XPathException("Duration value is too large", "FODT0002");
            }
            return new DayTimeDurationValue(nanos.Sign < 0, (long)secs, (int)rem);
        }

        private BigInteger totalNanoseconds()
        {
            return new BigInteger(signedSeconds()) * 1000000000 + signedNanoseconds();
        }

        /// <summary>The length in seconds, fraction included.</summary>
        public double getLengthInSeconds()
        {
            // This is a double approximation, so very long durations lose nanosecond precision.
            return signedSeconds() + signedNanoseconds() / 1e9;
        }

        public DayTimeDurationValue negate()
        {
            // Negating zero stays zero with no sign, because the base constructor clears the sign.
            return new DayTimeDurationValue(!negative, seconds, nanoseconds);
        }

        public DayTimeDurationValue add(DayTimeDurationValue other)
        {
            return fromNanoseconds(totalNanoseconds() + other.totalNanoseconds());
        }

        public DayTimeDurationValue subtract(DayTimeDurationValue other)
        {
            return fromNanoseconds(totalNanoseconds() - other.totalNanoseconds());
        }

        /// <summary>Multiplies by a number, rounding to the nanosecond: NaN is FOCA0005, infinity FODT0002.</summary>
        public DayTimeDurationValue multiply(double factor)
        {
            if (double.IsNaN(factor))
            {
                throw new XPathException("Cannot multiply a duration by NaN", "FOCA0005");
            }
            if (double.IsInfinity(factor))
            {
                throw new XPathException("Multiplying a duration by infinity overflows", "FODT0002");
            }
            // The Roundtrip conversion uses the factor's shortest decimal form, so 0.1 counts as
            // exactly 0.1. Halves round away from zero to whole nanoseconds.
            BigDecimal r = new BigDecimal(totalNanoseconds(), 0) * BigDecimal.FromDouble(factor, FloatConversion.Roundtrip);
            return fromNanoseconds((BigInteger)BigDecimal.Round(r, 0, RoundingMode.MidpointAwayFromZero));
        }

        /// <summary>Divides by a number: NaN is FOCA0005, zero FODT0002, infinity gives zero.</summary>
        public DayTimeDurationValue divide(double divisor)
        {
            if (double.IsNaN(divisor))
            {
                throw new XPathException("Cannot divide a duration by NaN", "FOCA0005");
            }
            if (divisor == 0)
            {
                throw new XPathException("Cannot divide a duration by zero", "FODT0002");
            }
            if (double.IsInfinity(divisor))
            {
                // Any finite duration divided by an infinity is zero.
                return new DayTimeDurationValue(false, 0, 0);
            }
            BigDecimal r = BigDecimal.Divide(new BigDecimal(totalNanoseconds(), 0),
                BigDecimal.FromDouble(divisor, FloatConversion.Roundtrip), 0, RoundingMode.MidpointAwayFromZero);
            return fromNanoseconds((BigInteger)r);
        }

        /// <summary>The ratio of two dayTimeDurations; a zero divisor is FOAR0001.</summary>
        public BigDecimal divide(DayTimeDurationValue other)
        {
            if (other.signum() == 0)
            {
                throw new XPathException("Cannot divide a duration by a zero duration", "FOAR0001");
            }
            // The ratio is taken in nanoseconds, so PT3S div PT2S is 1.5.
            return new BigDecimal(totalNanoseconds(), 0) / new BigDecimal(other.totalNanoseconds(), 0);
        }
    }
}
