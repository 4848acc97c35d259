using System;
using System.Text;
using Saxon.Hej.str;
using Saxon.Hej.trans;

namespace Saxon.Hej.value
{
    /// <summary>
    /// A value of one of the date and time types (dateTime, date, time and the g-types), holding an
    /// optional timezone as an offset in minutes.
    /// </summary>
    public abstract class CalendarValue : AtomicValue
    {
        /// <summary>The timezone of a value that has none.</summary>
        public const int NO_TIMEZONE = int.MinValue;

        /// <summary>An implicit timezone that is not known (for example at compile time).</summary>
        public const int MISSING_TIMEZONE = int.MaxValue;

        protected int tzMinutes = NO_TIMEZONE;

        public bool hasTimezone()
        {
            return tzMinutes != NO_TIMEZONE;
        }

        public int getTimezoneInMinutes()
        {
            return tzMinutes;
        }

        /// <summary>
        /// The dateTime this value stands for in comparisons: the value itself for a dateTime, its
        /// start for a date, and a reference day in 1972 filling the fields a time or g-type lacks.
        /// </summary>
        public abstract DateTimeValue toDateTime();

        /// <summary>
        /// The same instant in the given timezone (in minutes); a value without a timezone is given
        /// this one unchanged, and NO_TIMEZONE removes the timezone, keeping the local time.
        /// </summary>
        public abstract CalendarValue adjustTimezone(int tz);

        /// <summary>Adds a duration; months first, then the days and seconds.</summary>
        public abstract CalendarValue add(DurationValue duration);

        /// <summary>
        /// The difference this - other as a dayTimeDuration, where a value without a timezone is
        /// taken to be in the implicit timezone.
        /// </summary>
        public DayTimeDurationValue subtract(CalendarValue other, int implicitTimezone)
        {
            if (GetType() != other.GetType())
            {
                throw new XPathException("Cannot subtract values of different date/time types", "XPTY0004");
            }
            DateTimeValue a = toDateTime().withImplicitTimezone(implicitTimezone);
            DateTimeValue b = other.toDateTime().withImplicitTimezone(implicitTimezone);
            return DayTimeDurationValue.fromSecondsAndNanos(a.utcSeconds() - b.utcSeconds(),
                a.getNanosecond() - b.getNanosecond());
        }

        /// <summary>
        /// The difference this - other, with the implicit timezone of the dynamic context, or of
        /// this machine's clock when there is no context.
        /// </summary>
        public DayTimeDurationValue subtract(CalendarValue other, Saxon.Hej.expr.XPathContext context)
        {
            return subtract(other, context == null ? (int)DateTimeOffset.Now.Offset.TotalMinutes : context.getImplicitTimezone());
        }

        /// <summary>
        /// Compares two values of the same type by XPath rules: as instants, a value without a
        /// timezone being taken to be in the implicit timezone. Throws NoDynamicContextException when
        /// that is needed and MISSING_TIMEZONE is supplied.
        /// </summary>
        public int compareTo(CalendarValue other, int implicitTimezone)
        {
            if (GetType() != other.GetType())
            {
                throw new XPathException("Cannot compare values of different date/time types", "XPTY0004");
            }
            DateTimeValue a = toDateTime().withImplicitTimezone(implicitTimezone);
            DateTimeValue b = other.toDateTime().withImplicitTimezone(implicitTimezone);
            int c = a.utcSeconds().CompareTo(b.utcSeconds());
            return c != 0 ? c : a.getNanosecond().CompareTo(b.getNanosecond());
        }

        /// <summary>
        /// The value itself if it has a timezone, else the same local time in the implicit timezone;
        /// NoDynamicContextException if that is needed and MISSING_TIMEZONE is supplied.
        /// </summary>
        public override Saxon.Hej.expr.sort.AtomicMatchKey getXPathMatchKey(Saxon.Hej.lib.StringCollator collator, int implicitTimezone, int languageVersion)
        {
            if (hasTimezone())
            {
                return this;
            }
            if (implicitTimezone == MISSING_TIMEZONE)
            {
                throw new NoDynamicContextException("implicit timezone");
            }
            return adjustTimezone(implicitTimezone);
        }

        /// <summary>
        /// Equal when of the same type and either both have a timezone and are the same instant, or
        /// neither has one and the fields are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is CalendarValue other) || GetType() != other.GetType() || hasTimezone() != other.hasTimezone())
            {
                return false;
            }
            DateTimeValue a = toDateTime(), b = other.toDateTime();
            return a.utcSeconds() == b.utcSeconds() && a.getNanosecond() == b.getNanosecond();
        }

        public override int GetHashCode()
        {
            DateTimeValue a = toDateTime();
            return HashCode.Combine(GetType(), a.utcSeconds(), a.getNanosecond());
        }

        public override UnicodeString getUnicodeStringValue()
        {
            return StringView.tidy(canonical());
        }

        /// <summary>The canonical lexical form.</summary>
        internal abstract string canonical();

        protected static void checkTimezone(int tz)
        {
            if (tz != NO_TIMEZONE && (tz < -14 * 60 || tz > 14 * 60))
            {
                throw new XPathException("Timezone offset must be between -14:00 and +14:00", "FODT0003");
            }
        }

        public static bool isLeapYear(int year)
        {
            return year % 4 == 0 && (year % 100 != 0 || year % 400 == 0);
        }

        public static int daysInMonth(int year, int month)
        {
            return month == 2 ? (isLeapYear(year) ? 29 : 28) : (month == 4 || month == 6 || month == 9 || month == 11) ? 30 : 31;
        }

        /// <summary>Days from 1970-01-01 to the given proleptic Gregorian date (year 0 is 1 BCE).</summary>
        internal static long daysSinceEpoch(long year, int month, int day)
        {
            long y = month <= 2 ? year - 1 : year;
            long era = (y >= 0 ? y : y - 399) / 400;
            long yoe = y - era * 400;
            long doy = (153 * (month > 2 ? month - 3 : month + 9) + 2) / 5 + day - 1;
            long doe = yoe * 365 + yoe / 4 - yoe / 100 + doy;
            return era * 146097 + doe - 719468;
        }

        /// <summary>The inverse of daysSinceEpoch: {year, month, day}.</summary>
        internal static long[] dateFromDays(long days)
        {
            long z = days + 719468;
            long era = (z >= 0 ? z : z - 146096) / 146097;
            long doe = z - era * 146097;
            long yoe = (doe - doe / 1460 + doe / 36524 - doe / 146096) / 365;
            long doy = doe - (365 * yoe + yoe / 4 - yoe / 100);
            long mp = (5 * doy + 2) / 153;
            long d = doy - (153 * mp + 2) / 5 + 1;
            long m = mp < 10 ? mp + 3 : mp - 9;
            return new long[] { yoe + era * 400 + (m <= 2 ? 1 : 0), m, d };
        }

        internal static long floorDiv(long a, long b)
        {
            long q = a / b;
            return (a % b != 0 && (a < 0) != (b < 0)) ? q - 1 : q;
        }

        internal static int checkYear(long year)
        {
            if (year > int.MaxValue || year < int.MinValue + 1)
            {
                throw new XPathException("Year " + year + " is out of range", "FODT0001");
            }
            return (int)year;
        }

        internal static void appendYear(StringBuilder sb, int year)
        {
            if (year < 0)
            {
                sb.Append('-');
            }
            sb.Append(Math.Abs((long)year).ToString("0000"));
        }

        internal static void append2(StringBuilder sb, int n)
        {
            sb.Append((char)('0' + n / 10)).Append((char)('0' + n % 10));
        }

        internal static void appendSeconds(StringBuilder sb, int second, int nanos)
        {
            append2(sb, second);
            if (nanos != 0)
            {
                sb.Append('.').Append(nanos.ToString("000000000").TrimEnd('0'));
            }
        }

        internal void appendTimezone(StringBuilder sb)
        {
            if (tzMinutes == 0)
            {
                sb.Append('Z');
            }
            else if (tzMinutes != NO_TIMEZONE)
            {
                int tz = Math.Abs(tzMinutes);
                sb.Append(tzMinutes < 0 ? '-' : '+');
                append2(sb, tz / 60);
                sb.Append(':');
                append2(sb, tz % 60);
            }
        }

        /// <summary>
        /// Reads the lexical form of a date/time value; every failure is an XPathException FORG0001
        /// naming the type, except a year out of range (FODT0001).
        /// </summary>
        internal sealed class Lexer
        {
            private readonly string s;
            private readonly string typeName;
            private int pos;

            internal Lexer(string input, string typeName)
            {
                s = input.Trim(' ', '\t', '\r', '\n');
                this.typeName = typeName;
            }

            internal XPathException fail(string why)
            {
                return new XPathException("Invalid " + typeName + " value '" + s + "': " + why, "FORG0001");
            }

            internal bool accept(char c)
            {
                if (pos < s.Length && s[pos] == c)
                {
                    pos++;
                    return true;
                }
                return false;
            }

            internal void expect(char c)
            {
                if (!accept(c))
                {
                    throw fail("expected '" + c + "' at position " + (pos + 1));
                }
            }

            internal bool atEnd()
            {
                return pos >= s.Length;
            }

            /// <summary>Exactly n digits.</summary>
            internal int digits(int n)
            {
                int v = 0;
                for (int i = 0; i < n; i++)
                {
                    if (pos >= s.Length || s[pos] < '0' || s[pos] > '9')
                    {
                        throw fail("expected " + n + " digits at position " + (pos + 1 - i));
                    }
                    v = v * 10 + (s[pos++] - '0');
                }
                return v;
            }

            internal int range(int n, int min, int max, string what)
            {
                int v = digits(n);
                if (v < min || v > max)
                {
                    throw fail(what + " out of range");
                }
                return v;
            }

            /// <summary>A signed year of at least four digits, with no leading zero beyond four.</summary>
            internal int year()
            {
                bool negative = accept('-');
                int start = pos;
                while (pos < s.Length && s[pos] >= '0' && s[pos] <= '9')
                {
                    pos++;
                }
                int len = pos - start;
                if (len < 4 || (len > 4 && s[start] == '0'))
                {
                    throw fail("the year must have four digits, or more with no leading zero");
                }
                if (len > 10)
                {
                    throw new XPathException("Year in " + typeName + " value '" + s + "' is out of range", "FODT0001");
                }
                long y = long.Parse(s.Substring(start, len));
                return checkYear(negative ? -y : y);
            }

            /// <summary>A fraction of a second after '.', as nanoseconds (digits past nine dropped).</summary>
            internal int fraction()
            {
                if (!accept('.'))
                {
                    return 0;
                }
                int nanos = 0, n = 0;
                while (pos < s.Length && s[pos] >= '0' && s[pos] <= '9')
                {
                    if (n++ < 9)
                    {
                        nanos = nanos * 10 + (s[pos] - '0');
                    }
                    pos++;
                }
                if (n == 0)
                {
                    throw fail("no digits after '.'");
                }
                for (; n < 9; n++)
                {
                    nanos *= 10;
                }
                return nanos;
            }

            /// <summary>An optional timezone, which must end the input.</summary>
            internal int timezone()
            {
                int tz = NO_TIMEZONE;
                if (accept('Z'))
                {
                    tz = 0;
                }
                else if (pos < s.Length && (s[pos] == '+' || s[pos] == '-'))
                {
                    int sign = s[pos++] == '-' ? -1 : 1;
                    int h = range(2, 0, 14, "timezone hour");
                    expect(':');
                    int m = range(2, 0, 59, "timezone minutes");
                    if (h == 14 && m != 0)
                    {
                        throw fail("timezone out of range");
                    }
                    tz = sign * (h * 60 + m);
                }
                if (!atEnd())
                {
                    throw fail("unexpected character at position " + (pos + 1));
                }
                return tz;
            }

            /// <summary>"hh:mm:ss(.s+)?" as {hour, minute, second, nanos}, allowing 24:00:00 only.</summary>
            internal int[] time()
            {
                int h = range(2, 0, 24, "hour");
                expect(':');
                int m = range(2, 0, 59, "minutes");
                expect(':');
                int sec = range(2, 0, 59, "seconds");
                int nanos = fraction();
                if (h == 24 && (m != 0 || sec != 0 || nanos != 0))
                {
                    throw fail("hour 24 is allowed only as 24:00:00");
                }
                return new int[] { h, m, sec, nanos };
            }

            internal int day(int year, int month)
            {
                int d = range(2, 1, 31, "day");
                if (d > daysInMonth(year, month))
                {
                    throw fail("day out of range for the month");
                }
                return d;
            }
        }
    }
}
