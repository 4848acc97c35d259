using System;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.qt4;

/// <summary>
/// fn:civil-timezone($value, $place): the offset from UTC in force at the named place (an IANA
/// timezone name such as "America/New_York"; by default the local timezone) at the instant $value,
/// or at the local time $value there if it has no timezone. FODT0004 for an unknown place.
/// </summary>
public class CivilTimezoneFn : SystemFunction {
    public override Sequence call(XPathContext context, Sequence[] arguments) {
        var value = (DateTimeValue)arguments[0].head();
        string place = arguments.Length > 1 ? arguments[1].head()?.getStringValue() : null;
        TimeZoneInfo zone;
        try {
            zone = place == null ? TimeZoneInfo.Local : TimeZoneInfo.FindSystemTimeZoneById(place);
        } catch (Exception e) when (e is TimeZoneNotFoundException || e is InvalidTimeZoneException) {
            throw new XPathException("No timezone data for place " + place, "FODT0004", context);
        }
        DateTimeValue v = value.hasTimezone() ? value.adjustTimezone(0) : value;
        DateTime instant;
        try {
            instant = new DateTime(v.getYear(), v.getMonth(), v.getDay(), v.getHour(), v.getMinute(), v.getSecond(),
                value.hasTimezone() ? DateTimeKind.Utc : DateTimeKind.Unspecified);
        } catch (ArgumentOutOfRangeException) {
            throw new XPathException("No timezone data for the year " + v.getYear(), "FODT0004", context);
        }
        return DayTimeDurationValue.fromMilliseconds((long)zone.GetUtcOffset(instant).TotalMilliseconds);
    }
}
