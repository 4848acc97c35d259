using Saxon.Hej.trans;
using Saxon.Hej.type;

namespace Saxon.Hej.value
{
    /// <summary>
    /// Base of xs:date and the g-types (gYear, gYearMonth, gMonth, gMonthDay, gDay). Fields a type
    /// lacks hold the reference values used to compare it: year 1972, month 12 for gDay, day 1.
    /// </summary>
    public abstract class GDateValue : CalendarValue
    {
        protected readonly int year;
        protected readonly int month, day;

        protected GDateValue(int year, int month, int day, int tz)
        {
            this.year = year;
            this.month = month;
            this.day = day;
            tzMinutes = tz;
        }

        public int getYear() => year;
        public int getMonth() => month;
        public int getDay() => day;

        /// <summary>A value of the same type with the given fields.</summary>
        protected abstract GDateValue make(int year, int month, int day, int tz);

        public override AtomicValue copyAsSubType(AtomicType type)
        {
            GDateValue v = make(year, month, day, tzMinutes);
            v.typeLabel = type;
            return v;
        }

        public override DateTimeValue toDateTime()
        {
            return new DateTimeValue(year, month, day, 0, 0, 0, 0, tzMinutes);
        }

        /// <summary>Adjusts the start of the day (as XPath does for a date) and keeps the date part.</summary>
        public override GDateValue adjustTimezone(int tz)
        {
            checkTimezone(tz);
            if (tz == NO_TIMEZONE || !hasTimezone())
            {
                return make(year, month, day, tz);
            }
            DateTimeValue dt = toDateTime().adjustTimezone(tz);
            return make(dt.getYear(), dt.getMonth(), dt.getDay(), tz);
        }

        /// <summary>Durations can be added to an xs:date only, which overrides this.</summary>
        public override CalendarValue add(DurationValue duration)
        {
            throw new XPathException("Cannot add a duration to a value of type " + GetType().Name, "XPTY0004");
        }
    }
}
