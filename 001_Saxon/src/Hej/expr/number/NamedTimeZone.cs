namespace Saxon.Hej.expr.number
{
    using System;
    using Saxon.Ejava.util;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;

    /// <summary>Civil time at places named by IANA timezone names such as "Europe/London".</summary>
    public static class NamedTimeZone
    {
        private static TimeZoneInfo find(string place)
        {
            try
            {
                return TimeZoneInfo.FindSystemTimeZoneById(place);
            }
            catch (Exception e) when (e is TimeZoneNotFoundException || e is InvalidTimeZoneException)
            {
                return null;
            }
        }

        private static DateTime utc(DateTimeValue value)
        {
            DateTimeValue v = value.adjustTimezone(0);
            return new DateTime(v.getYear(), v.getMonth(), v.getDay(), v.getHour(), v.getMinute(), v.getSecond(), DateTimeKind.Utc);
        }

        /// <summary>The offset from UTC, in seconds, of civil time at the place at the instant (a dateTime with timezone); FODT0004 for an unknown place.</summary>
        public static int civilTimeOffsetInSeconds(DateTimeValue input, string place)
        {
            TimeZoneInfo zone = find(place) ?? throw new XPathException("Unknown timezone " + place, "FODT0004");
            return (int)zone.GetUtcOffset(utc(input)).TotalSeconds;
        }

        /// <summary>Whether daylight saving time is in force at the place at the instant; empty for an unknown place.</summary>
        public static Optional<bool> inSummerTime(DateTimeValue input, string place)
        {
            TimeZoneInfo zone = find(place);
            return zone == null ? Optional<bool>.empty() : Optional<bool>.of(zone.IsDaylightSavingTime(utc(input)));
        }
    }
}
