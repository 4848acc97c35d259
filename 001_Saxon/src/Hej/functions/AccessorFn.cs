namespace Saxon.Hej.functions
{
    using System;
    using System.Numerics;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;
    using Singulink.Numerics;

    /// <summary>
    /// The functions that extract one component of a date, time or duration (year-from-dateTime,
    /// hours-from-time, seconds-from-duration, timezone-from-date, ...). A component the value's type
    /// lacks, and a missing timezone, give the empty sequence.
    /// </summary>
    public abstract class AccessorFn : SystemFunction
    {
        /// <summary>
        /// One enum serves both date/time and duration functions. YearFromDateTime and
        /// YearsFromDuration share YEAR and are told apart by the value's type.
        /// </summary>
        public enum Component { YEAR, MONTH, DAY, HOURS, MINUTES, SECONDS, TIMEZONE }

        /// <summary>The component this function extracts.</summary>
        public abstract Component getComponentId();

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            // The empty sequence gives a null head, and so an empty result.
            Item arg = arguments[0].head();
            return SequenceTool.itemOrEmpty(arg == null ? null : getComponent((AtomicValue)arg, getComponentId()));
        }

        /// <summary>The component of a date/time or duration value, or null if the value has none.</summary>
        public static AtomicValue getComponent(AtomicValue value, Component component)
        {
            // Durations are checked first; each of their components is read directly from the
            // duration.
            if (value is DurationValue d)
            {
                switch (component)
                {
                    case Component.YEAR: return Int64Value.makeIntegerValue(d.getYears());
                    case Component.MONTH: return Int64Value.makeIntegerValue(d.getMonths());
                    case Component.DAY: return Int64Value.makeIntegerValue(d.getDays());
                    case Component.HOURS: return Int64Value.makeIntegerValue(d.getHours());
                    case Component.MINUTES: return Int64Value.makeIntegerValue(d.getMinutes());
                    default: return seconds(d.getSeconds(), d.getNanoseconds());
                }
            }
            // Any value that is not a duration must be a CalendarValue; otherwise the cast throws
            // InvalidCastException.
            CalendarValue c = (CalendarValue)value;
            if (component == Component.TIMEZONE)
            {
                int tz = c.getTimezoneInMinutes();
                // The sign is given separately from the magnitude in seconds: -300 minutes gives
                // negative with 18000 seconds, that is -PT5H. Without a timezone the result is
                // empty.
                return c.hasTimezone() ? new DayTimeDurationValue(tz < 0, Math.Abs(tz) * 60L, 0) : null;
            }
            // Every calendar type is converted to a dateTime so that one set of getters applies;
            // the original type then decides which components exist.
            DateTimeValue dt = c.toDateTime();
            bool hasDate = value is DateTimeValue || value is DateValue;
            switch (component)
            {
                case Component.YEAR:
                    // For example, the year from an xs:gMonthDay gives the empty sequence.
                    return hasDate || value is GYearValue || value is GYearMonthValue ? Int64Value.makeIntegerValue(dt.getYear()) : null;
                case Component.MONTH:
                    return hasDate || value is GYearMonthValue || value is GMonthValue || value is GMonthDayValue ? Int64Value.makeIntegerValue(dt.getMonth()) : null;
                case Component.DAY:
                    return hasDate || value is GMonthDayValue || value is GDayValue ? Int64Value.makeIntegerValue(dt.getDay()) : null;
            }
            // Hours, minutes and seconds exist only for xs:dateTime and xs:time.
            if (!(value is DateTimeValue || value is TimeValue))
            {
                return null;
            }
            return component == Component.HOURS ? Int64Value.makeIntegerValue(dt.getHour())
                : component == Component.MINUTES ? Int64Value.makeIntegerValue(dt.getMinute())
                : seconds(dt.getSecond(), dt.getNanosecond());
        }

        private static AtomicValue seconds(int seconds, int nanos)
        {
            // The result is an exact decimal scaled by 10^-9: 12 seconds and 500000000 nanoseconds
            // give 12500000000 × 10^-9 = 12.5.
            return new BigDecimalValue(new BigDecimal(new BigInteger(seconds) * 1000000000 + nanos, -9));
        }

        /// <summary>
        /// Each subclass fixes one component; the argument's type decides between duration and
        /// date/time handling.
        /// </summary>
        public class YearFromDateTime : AccessorFn { public override Component getComponentId() => Component.YEAR; }
        public class MonthFromDateTime : AccessorFn { public override Component getComponentId() => Component.MONTH; }
        public class DayFromDateTime : AccessorFn { public override Component getComponentId() => Component.DAY; }
        public class HoursFromDateTime : AccessorFn { public override Component getComponentId() => Component.HOURS; }
        public class MinutesFromDateTime : AccessorFn { public override Component getComponentId() => Component.MINUTES; }
        public class SecondsFromDateTime : AccessorFn { public override Component getComponentId() => Component.SECONDS; }
        public class TimezoneFromDateTime : AccessorFn { public override Component getComponentId() => Component.TIMEZONE; }
        public class YearsFromDuration : AccessorFn { public override Component getComponentId() => Component.YEAR; }
        public class MonthsFromDuration : AccessorFn { public override Component getComponentId() => Component.MONTH; }
        public class DaysFromDuration : AccessorFn { public override Component getComponentId() => Component.DAY; }
        public class HoursFromDuration : AccessorFn { public override Component getComponentId() => Component.HOURS; }
        public class MinutesFromDuration : AccessorFn { public override Component getComponentId() => Component.MINUTES; }
        public class SecondsFromDuration : AccessorFn { public override Component getComponentId() => Component.SECONDS; }
    }
}
