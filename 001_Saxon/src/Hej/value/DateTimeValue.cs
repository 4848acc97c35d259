using System;
using System.Numerics;
using System.Text;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Singulink.Numerics;

namespace Saxon.Hej.value
{
    /// <summary>An xs:dateTime value (also xs:dateTimeStamp, by its type label).</summary>
    public class DateTimeValue : CalendarValue
    {
        /// <summary>
        /// The constructor stores these fields without checking them; callers must pass valid
        /// values.
        /// </summary>
        private readonly int year;
        private readonly int month, day, hour, minute, second, nanosecond;

        /// <summary>1970-01-01T00:00:00Z.</summary>
        public static readonly DateTimeValue EPOCH = new DateTimeValue(1970, 1, 1, 0, 0, 0, 0, 0);

        /// <summary>A dateTime from valid fields (hour 0-23); tz in minutes or NO_TIMEZONE.</summary>
        public DateTimeValue(int year, int month, int day, int hour, int minute, int second, int nanosecond, int tz)
        {
            this.year = year;
            this.month = month;
            this.day = day;
            this.hour = hour;
            this.minute = minute;
            this.second = second;
            this.nanosecond = nanosecond;
            tzMinutes = tz;
            typeLabel = BuiltInAtomicType.DATE_TIME;
        }

        /// <summary>Parses the lexical form of an xs:dateTime; 24:00:00 becomes the start of the next day.</summary>
        public static DateTimeValue parseDateTime(string s)
        {
            // Fields are read in lexical order; the day is read after the year and month because
            // its upper bound depends on both.
            Lexer lex = new Lexer(s, "xs:dateTime");
            int y = lex.year();
            lex.expect('-');
            int m = lex.range(2, 1, 12, "month");
            lex.expect('-');
            int d = lex.day(y, m);
            lex.expect('T');
            int[] t = lex.time();
            int tz = lex.timezone();
            // Hour 24 becomes 00:00 on the next day, and fromLocalSeconds rolls the month and year
            // over. The fraction is set to zero.
            if (t[0] == 24)
            {
                return fromLocalSeconds(daysSinceEpoch(y, m, d) * 86400 + 86400, 0, tz);
            }
            return new DateTimeValue(y, m, d, t[0], t[1], t[2], t[3], tz);
        }

        /// <summary>The current date-time of the execution the context belongs to; the clock's now when there is no context.</summary>
        public static DateTimeValue getCurrentDateTime(Saxon.Hej.expr.XPathContext context)
        {
            return context == null ? now() : context.getCurrentDateTime();
        }

        /// <summary>The current date and time, in the local timezone (so an xs:dateTimeStamp).</summary>
        public static DateTimeValue now()
        {
            // Ticks modulo TicksPerSecond are 100 ns units, so times 100 gives nanoseconds:
            // 1234567 gives 123456700. The result always has an offset, so it is labelled
            // xs:dateTimeStamp.
            DateTimeOffset n = DateTimeOffset.Now;
            return new DateTimeValue(n.Year, n.Month, n.Day, n.Hour, n.Minute, n.Second,
                (int)(n.Ticks % TimeSpan.TicksPerSecond) * 100, (int)n.Offset.TotalMinutes) { typeLabel = BuiltInAtomicType.DATE_TIME_STAMP };
        }

        internal static DateTimeValue fromLocalSeconds(long seconds, int nanos, int tz)
        {
            // floorDiv keeps secs in 0..86399 before the epoch: -1 gives day -1 at 23:59:59.
            long days = floorDiv(seconds, 86400);
            int secs = (int)(seconds - days * 86400);
            long[] ymd = dateFromDays(days);
            return new DateTimeValue(checkYear(ymd[0]), (int)ymd[1], (int)ymd[2], secs / 3600, secs / 60 % 60, secs % 60, nanos, tz);
        }

        /// <summary>A copy labelled with the given type, for example xs:dateTimeStamp.</summary>
        public DateTimeValue withMetadata(AtomicType type)
        {
            return copyAsSubType(type);
        }

        public override DateTimeValue copyAsSubType(AtomicType type)
        {
            // The object initializer runs after the constructor, replacing its xs:dateTime label.
            return new DateTimeValue(year, month, day, hour, minute, second, nanosecond, tzMinutes) { typeLabel = type };
        }

        public override BuiltInAtomicType getPrimitiveType() => BuiltInAtomicType.DATE_TIME;

        public int getYear() => year;
        public int getMonth() => month;
        public int getDay() => day;
        public int getHour() => hour;
        public int getMinute() => minute;
        public int getSecond() => second;
        public int getNanosecond() => nanosecond;

        internal long localSeconds()
        {
            // Wall-clock seconds; the timezone and nanoseconds are ignored.
            return daysSinceEpoch(year, month, day) * 86400 + hour * 3600 + minute * 60 + second;
        }

        /// <summary>Seconds since the epoch, taking a value without a timezone as UTC.</summary>
        internal long utcSeconds()
        {
            // Subtracts the offset: 10:00 at +02:00 gives 08:00 UTC (120 minutes, 7200 seconds).
            return localSeconds() - (hasTimezone() ? tzMinutes * 60L : 0);
        }

        /// <summary>Seconds since 1970-01-01T00:00:00Z, with the fraction; no timezone counts as UTC.</summary>
        public BigDecimal secondsSinceEpoch()
        {
            // Scaled to nanoseconds with exponent -9: 1 second and 500000000 ns give mantissa
            // 1500000000, that is 1.5.
            return new BigDecimal(new BigInteger(utcSeconds()) * 1000000000 + nanosecond, -9);
        }

        public override DateTimeValue toDateTime()
        {
            return this;
        }

        public DateValue toDate()
        {
            return new DateValue(year, month, day, tzMinutes);
        }

        public TimeValue toTime()
        {
            return new TimeValue(hour, minute, second, nanosecond, tzMinutes);
        }

        /// <summary>This value, or if it has no timezone, this one with the implicit timezone.</summary>
        internal DateTimeValue withImplicitTimezone(int implicitTimezone)
        {
            if (hasTimezone())
            {
                return this;
            }
            // With no timezone and no implicit one available, the context has to supply it, which
            // this exception signals.
            if (implicitTimezone == MISSING_TIMEZONE)
            {
                throw new NoDynamicContextException("implicit timezone");
            }
            return new DateTimeValue(year, month, day, hour, minute, second, nanosecond, implicitTimezone);
        }

        public override DateTimeValue adjustTimezone(int tz)
        {
            checkTimezone(tz);
            // Removing a timezone, or setting one on a value that has none, keeps the local
            // fields. Only a shift between two real timezones moves the clock.
            if (tz == NO_TIMEZONE || !hasTimezone())
            {
                return new DateTimeValue(year, month, day, hour, minute, second, nanosecond, tz);
            }
            // For example, 10:00+02:00 adjusted to -05:00 is 08:00 UTC, so 03:00-05:00.
            return fromLocalSeconds(utcSeconds() + tz * 60L, nanosecond, tz);
        }

        /// <summary>The same instant in UTC; a value without a timezone is first put in the implicit one.</summary>
        public DateTimeValue adjustToUTC(int implicitTimezone)
        {
            return withImplicitTimezone(implicitTimezone).adjustTimezone(0);
        }

        public override DateTimeValue add(DurationValue duration)
        {
            try
            {
                DateTimeValue r = this;
                // Months are added before seconds. The day is clamped to the new month's length,
                // so day 31 plus one month into a 30-day month gives day 30.
                int months = duration.signedMonths();
                if (months != 0)
                {
                    // Months counted from year zero. floorDiv keeps negative totals right: year 5,
                    // month 1, minus 1 month gives total 59, so year 4, month 12.
                    long total = checked(year * 12L + month - 1 + months);
                    int y = checkYear(floorDiv(total, 12));
                    int m = (int)(total - floorDiv(total, 12) * 12) + 1;
                    r = new DateTimeValue(y, m, Math.Min(day, daysInMonth(y, m)), hour, minute, second, nanosecond, tzMinutes);
                }
                // The nanosecond sum may be negative or exceed one second. floorDiv carries the
                // excess into seconds and leaves 0..999999999: -1 ns carries -1 second and leaves
                // 999999999.
                long nanos = r.nanosecond + (long)duration.signedNanoseconds();
                long secs = checked(r.localSeconds() + duration.signedSeconds() + floorDiv(nanos, 1000000000));
                // The arithmetic is on local time, and the original timezone is kept.
                return fromLocalSeconds(secs, (int)(nanos - floorDiv(nanos, 1000000000) * 1000000000), tzMinutes);
            }
            catch (OverflowException)
            {
                throw new XPathException("Date/time arithmetic overflow", "FODT0001");
            }
        }

        internal override string canonical()
        {
            StringBuilder sb = new StringBuilder(30);
            appendYear(sb, year);
            sb.Append('-');
            append2(sb, month);
            sb.Append('-');
            append2(sb, day);
            sb.Append('T');
            append2(sb, hour);
            sb.Append(':');
            append2(sb, minute);
            sb.Append(':');
            appendSeconds(sb, second, nanosecond);
            appendTimezone(sb);
            return sb.ToString();
        }
    }
}
