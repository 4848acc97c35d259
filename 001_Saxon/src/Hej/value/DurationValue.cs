using System;
using System.Text;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;

namespace Saxon.Hej.value
{
    /// <summary>
    /// An xs:duration value: a sign, a number of months, and a number of seconds with nanoseconds
    /// (the magnitudes all non-negative). Base of dayTimeDuration and yearMonthDuration.
    /// </summary>
    public class DurationValue : AtomicValue
    {
        protected readonly bool negative;
        protected readonly int months;
        protected readonly long seconds;
        protected readonly int nanoseconds;

        public DurationValue(bool negative, int months, long seconds, int nanoseconds)
        {
            // Zero is never negative, so -PT0S equals PT0S and signum returns 0 for it.
            this.negative = negative && (months != 0 || seconds != 0 || nanoseconds != 0);
            this.months = months;
            this.seconds = seconds;
            this.nanoseconds = nanoseconds;
            typeLabel = BuiltInAtomicType.DURATION;
        }

        /// <summary>Parses the lexical form of an xs:duration.</summary>
        public static DurationValue parseDuration(string s)
        {
            long[] p = parse(s, "xs:duration", true, true);
            return new DurationValue(p[0] != 0, (int)p[1], p[2], (int)p[3]);
        }

        /// <summary>
        /// Reads "-?PnYnMnDTnHnMn.nS" as {negative (0/1), months, seconds, nanoseconds}, allowing the
        /// year/month part and the day/time part as asked. A bad form is FORG0001, a total too
        /// large FODT0002.
        /// </summary>
        internal static long[] parse(string input, string typeName, bool yearMonth, bool dayTime)
        {
            string s = input.Trim(' ', '\t', '\r', '\n');
            Func<string, XPathException> fail = why => new XPathException("Invalid " + typeName + " value '" + s + "': " + why, "FORG0001");
            int i = 0;
            bool neg = s.StartsWith('-');
            if (neg)
            {
                i++;
            }
            // This also consumes the 'P'.
            if (i >= s.Length || s[i++] != 'P')
            {
                throw fail("expected 'P'");
            }
            // Indexes 0-2 hold Y, M, D and 4-6 hold H, M, S. Index 3 stays unused, so every time
            // component ranks after D.
            long[] parts = new long[7];
            int nanos = 0, last = -1;
            bool inTime = false, hasYearMonth = false, hasDayTime = false;
            while (i < s.Length)
            {
                if (s[i] == 'T')
                {
                    // 'T' may appear only once and must be followed by a component.
                    if (inTime || ++i == s.Length)
                    {
                        throw fail("misplaced 'T'");
                    }
                    inTime = true;
                    continue;
                }
                int start = i;
                while (i < s.Length && s[i] >= '0' && s[i] <= '9')
                {
                    i++;
                }
                if (i == start || i == s.Length)
                {
                    throw fail("expected a number and a designator");
                }
                // Up to 18 digits always fit a long, so the Parse below cannot overflow.
                if (i - start > 18)
                {
                    throw new XPathException("Duration component of '" + s + "' is too large", "FODT0002");
                }
                long v = long.Parse(s.Substring(start, i - start));
                bool fraction = s[i] == '.';
                if (fraction)
                {
                    int n = 0;
                    while (++i < s.Length && s[i] >= '0' && s[i] <= '9')
                    {
                        // Digit n weighs 10^(8-n). Digits past the ninth are dropped, so
                        // ".1234567891" gives 123456789 ns.
                        nanos += n < 9 ? (s[i] - '0') * (int)Math.Pow(10, 8 - n) : 0;
                        n++;
                    }
                    // A point with no digits, or a fraction with no designator after it, is
                    // rejected.
                    if (n == 0 || i == s.Length)
                    {
                        throw fail("bad fraction");
                    }
                }
                // 'M' means months before 'T' and minutes after it. An unknown letter gives -1, or
                // 3 in the time part.
                int index = inTime ? "HMS".IndexOf(s[i]) + 4 : "YMD".IndexOf(s[i]);
                // Designators must strictly increase, which rejects repeats and the wrong order
                // (PT1M1H). A fraction is allowed only on seconds.
                if (index < (inTime ? 4 : 0) || index <= last || (fraction && index != 6))
                {
                    throw fail("unexpected '" + s[i] + "'");
                }
                parts[index] = v;
                last = index;
                hasYearMonth |= index <= 1;
                hasDayTime |= index > 1;
                i++;
            }
            // A bare "P", or a 'T' with no time component after it, is rejected.
            if (last < 0 || (inTime && last < 4))
            {
                throw fail("no components");
            }
            if ((!yearMonth && hasYearMonth) || (!dayTime && hasDayTime))
            {
                throw fail(yearMonth ? "only years and months are allowed" : "years and months are not allowed");
            }
            try
            {
                // The month total must also fit an int; checked turns any long overflow into
                // FODT0002.
                long m = checked(parts[0] * 12 + parts[1]);
                if (m > int.MaxValue)
                {
                    throw new OverflowException();
                }
                // For example, P1DT2H gives 1*86400 + 2*3600 = 93600 seconds.
                long secs = checked(parts[2] * 86400 + parts[4] * 3600 + parts[5] * 60 + parts[6]);
                return new long[] { neg ? 1 : 0, m, secs, nanos };
            }
            catch (OverflowException)
            {
                throw new XPathException("Duration '" + s + "' is too large", "FODT0002");
            }
        }

        public override BuiltInAtomicType getPrimitiveType() => BuiltInAtomicType.DURATION;

        /// <summary>A copy with the given label, as a dayTimeDuration or yearMonthDuration value when the type derives from one.</summary>
        public override AtomicValue copyAsSubType(AtomicType type)
        {
            // The base-type chain is walked so that types derived from a subtype get that
            // subtype's class. A dayTimeDuration drops the months, and a yearMonthDuration drops
            // the seconds.
            DurationValue v = derivesFrom(type, BuiltInAtomicType.DAY_TIME_DURATION) ? new DayTimeDurationValue(negative, seconds, nanoseconds)
                : derivesFrom(type, BuiltInAtomicType.YEAR_MONTH_DURATION) ? new YearMonthDurationValue(signedMonths())
                : new DurationValue(negative, months, seconds, nanoseconds);
            v.typeLabel = type;
            return v;
        }

        private static bool derivesFrom(SchemaType type, BuiltInAtomicType ancestor)
        {
            for (SchemaType t = type; t != null; t = t.getBaseType())
            {
                if (t == ancestor)
                {
                    return true;
                }
            }
            return false;
        }

        public int signum()
        {
            return negative ? -1 : (months != 0 || seconds != 0 || nanoseconds != 0) ? 1 : 0;
        }

        internal int signedMonths() => negative ? -months : months;
        internal long signedSeconds() => negative ? -seconds : seconds;
        internal int signedNanoseconds() => negative ? -nanoseconds : nanoseconds;

        /// <summary>
        /// Division and remainder truncate toward zero, so every component shares the sign. For
        /// example, -PT90M gives -1 hour and -30 minutes.
        /// </summary>
        public int getYears() => signedMonths() / 12;
        public int getMonths() => signedMonths() % 12;
        public long getDays() => signedSeconds() / 86400;
        public int getHours() => (int)(signedSeconds() % 86400 / 3600);
        public int getMinutes() => (int)(signedSeconds() % 3600 / 60);
        public int getSeconds() => (int)(signedSeconds() % 60);
        public int getNanoseconds() => signedNanoseconds();

        /// <summary>
        /// Orders two dayTimeDurations or two yearMonthDurations; other durations have no order in
        /// XPath (XPTY0004).
        /// </summary>
        public int compareTo(DurationValue other)
        {
            if (this is DayTimeDurationValue && other is DayTimeDurationValue)
            {
                // Seconds and nanoseconds carry the same sign, so comparing seconds first and then
                // nanoseconds orders correctly.
                int c = signedSeconds().CompareTo(other.signedSeconds());
                return c != 0 ? c : signedNanoseconds().CompareTo(other.signedNanoseconds());
            }
            if (this is YearMonthDurationValue && other is YearMonthDurationValue)
            {
                return signedMonths().CompareTo(other.signedMonths());
            }
            throw new XPathException("Only dayTimeDurations or yearMonthDurations can be ordered", "XPTY0004");
        }

        /// <summary>Equal when the months and the seconds are equal, whatever the duration subtype.</summary>
        public override bool Equals(object obj)
        {
            // A subtype compares equal to an xs:duration with the same fields. The hash uses the
            // same fields, so the two stay consistent.
            return obj is DurationValue d && d.negative == negative && d.months == months
                && d.seconds == seconds && d.nanoseconds == nanoseconds;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(signedMonths(), signedSeconds(), signedNanoseconds());
        }

        public override UnicodeString getUnicodeStringValue()
        {
            return StringView.tidy(canonical());
        }

        /// <summary>The canonical lexical form; zero is PT0S.</summary>
        internal virtual string canonical()
        {
            if (signum() == 0)
            {
                return "PT0S";
            }
            StringBuilder sb = new StringBuilder(24);
            sb.Append(negative ? "-P" : "P");
            // The output is normalized: 14 months print as P1Y2M, and 93600 seconds as P1DT2H.
            if (months >= 12)
            {
                sb.Append(months / 12).Append('Y');
            }
            if (months % 12 != 0)
            {
                sb.Append(months % 12).Append('M');
            }
            if (seconds >= 86400)
            {
                sb.Append(seconds / 86400).Append('D');
            }
            long rest = seconds % 86400;
            if (rest != 0 || nanoseconds != 0)
            {
                sb.Append('T');
                if (rest >= 3600)
                {
                    sb.Append(rest / 3600).Append('H');
                }
                if (rest % 3600 >= 60)
                {
                    sb.Append(rest % 3600 / 60).Append('M');
                }
                if (rest % 60 != 0 || nanoseconds != 0)
                {
                    sb.Append(rest % 60);
                    if (nanoseconds != 0)
                    {
                        // The nine-digit padding places each digit correctly before trailing zeros
                        // are trimmed, so 500000000 prints as ".5".
                        sb.Append('.').Append(nanoseconds.ToString("000000000").TrimEnd('0'));
                    }
                    sb.Append('S');
                }
            }
            return sb.ToString();
        }
    }
}
