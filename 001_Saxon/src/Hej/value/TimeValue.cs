using System.Text;
using Saxon.Hej.trans;
using Saxon.Hej.type;

namespace Saxon.Hej.value
{
    /// <summary>An xs:time value; compared as a time on the reference day 1972-12-31.</summary>
    public class TimeValue : CalendarValue
    {
        private readonly int hour, minute, second, nanosecond;

        /// <summary>
        /// The fields are stored without range checks. tz is in minutes.
        /// </summary>
        public TimeValue(int hour, int minute, int second, int nanosecond, int tz)
        {
            this.hour = hour;
            this.minute = minute;
            this.second = second;
            this.nanosecond = nanosecond;
            tzMinutes = tz;
            typeLabel = BuiltInAtomicType.TIME;
        }

        /// <summary>Parses the lexical form of an xs:time; 24:00:00 becomes 00:00:00.</summary>
        public static TimeValue parseTime(string s)
        {
            Lexer lex = new Lexer(s, "xs:time");
            int[] t = lex.time();
            // An hour of 24 becomes 0, so 24:00:00 is stored as midnight. Hours 0 to 23 are
            // unchanged.
            return new TimeValue(t[0] % 24, t[1], t[2], t[3], lex.timezone());
        }

        public override BuiltInAtomicType getPrimitiveType() => BuiltInAtomicType.TIME;

        public override AtomicValue copyAsSubType(AtomicType type)
        {
            return new TimeValue(hour, minute, second, nanosecond, tzMinutes) { typeLabel = type };
        }

        public int getHour() => hour;
        public int getMinute() => minute;
        public int getSecond() => second;
        public int getNanosecond() => nanosecond;

        public override DateTimeValue toDateTime()
        {
            // The fixed reference date 1972-12-31 is used for comparison and timezone adjustment.
            return new DateTimeValue(1972, 12, 31, hour, minute, second, nanosecond, tzMinutes);
        }

        public override TimeValue adjustTimezone(int tz)
        {
            DateTimeValue dt = toDateTime().adjustTimezone(tz);
            // The date part is dropped, so the result wraps round midnight. For example,
            // 23:00-05:00 adjusted to Z gives 04:00Z.
            return new TimeValue(dt.getHour(), dt.getMinute(), dt.getSecond(), nanosecond, tz);
        }

        /// <summary>Adds the seconds of a dayTimeDuration, wrapping round midnight.</summary>
        public override TimeValue add(DurationValue duration)
        {
            // Any month part is a type error, so only a dayTimeDuration is accepted.
            if (duration.signedMonths() != 0)
            {
                throw new XPathException("Only a dayTimeDuration can be added to an xs:time", "XPTY0004");
            }
            // The sum is done without a timezone, so it is clock arithmetic only, and tzMinutes is
            // put back afterwards. For example, 23:30 plus PT1H gives 00:30.
            DateTimeValue dt = new DateTimeValue(1972, 12, 31, hour, minute, second, nanosecond, NO_TIMEZONE).add(duration);
            return new TimeValue(dt.getHour(), dt.getMinute(), dt.getSecond(), dt.getNanosecond(), tzMinutes);
        }

        internal override string canonical()
        {
            StringBuilder sb = new StringBuilder(20);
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
