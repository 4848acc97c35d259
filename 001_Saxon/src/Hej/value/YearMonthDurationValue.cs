using System;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Singulink.Numerics;

namespace Saxon.Hej.value
{
    /// <summary>An xs:yearMonthDuration value: years and months only.</summary>
    public class YearMonthDurationValue : DurationValue
    {
        public YearMonthDurationValue(int signedMonths) : base(signedMonths < 0, Math.Abs(signedMonths), 0, 0)
        {
            typeLabel = BuiltInAtomicType.YEAR_MONTH_DURATION;
        }

        /// <summary>Parses the lexical form of an xs:yearMonthDuration.</summary>
        public static YearMonthDurationValue parseYearMonthDuration(string s)
        {
            long[] p = parse(s, "xs:yearMonthDuration", true, false);
            return new YearMonthDurationValue(p[0] != 0 ? -(int)p[1] : (int)p[1]);
        }

        private static YearMonthDurationValue fromMonths(double months)
        {
            if (double.IsNaN(months) || months > int.MaxValue || months < -int.MaxValue)
            {
                throw new XPathException("Duration value is too large", "FODT0002");
            }
            return new YearMonthDurationValue((int)months);
        }

        public YearMonthDurationValue negate()
        {
            return new YearMonthDurationValue(-signedMonths());
        }

        public YearMonthDurationValue add(YearMonthDurationValue other)
        {
            return fromMonths((double)signedMonths() + other.signedMonths());
        }

        public YearMonthDurationValue subtract(YearMonthDurationValue other)
        {
            return fromMonths((double)signedMonths() - other.signedMonths());
        }

        /// <summary>Multiplies by a number, rounding half up to a whole month: NaN is FOCA0005, overflow FODT0002.</summary>
        public YearMonthDurationValue multiply(double factor)
        {
            if (double.IsNaN(factor))
            {
                throw new XPathException("Cannot multiply a duration by NaN", "FOCA0005");
            }
            return fromMonths(Math.Floor(signedMonths() * factor + 0.5));
        }

        /// <summary>Divides by a number, rounding half up: NaN is FOCA0005, zero FODT0002.</summary>
        public YearMonthDurationValue divide(double divisor)
        {
            if (double.IsNaN(divisor))
            {
                throw new XPathException("Cannot divide a duration by NaN", "FOCA0005");
            }
            if (divisor == 0)
            {
                throw new XPathException("Cannot divide a duration by zero", "FODT0002");
            }
            return fromMonths(Math.Floor(signedMonths() / divisor + 0.5));
        }

        /// <summary>The ratio of two yearMonthDurations; a zero divisor is FOAR0001.</summary>
        public BigDecimal divide(YearMonthDurationValue other)
        {
            if (other.signum() == 0)
            {
                throw new XPathException("Cannot divide a duration by a zero duration", "FOAR0001");
            }
            return new BigDecimal(signedMonths(), 0) / new BigDecimal(other.signedMonths(), 0);
        }

        /// <summary>The canonical lexical form; zero is P0M.</summary>
        internal override string canonical()
        {
            return signum() == 0 ? "P0M" : base.canonical();
        }
    }
}
