using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.value;
using Singulink.Numerics;

namespace Saxon.Eej.functions.qt4;

/// <summary>
/// fn:parts-of-dateTime: a dateTime-record with the components that the date, time or partial date
/// value has; seconds include the fraction, and the timezone is present only if the value has one.
/// </summary>
public class PartsOfDateTimeFn : SystemFunction {
    public override Sequence call(XPathContext context, Sequence[] arguments) {
        var value = (CalendarValue)arguments[0].head();
        if (value == null) {
            return EmptySequence.INSTANCE;
        }
        // The slots are 0 year, 1 month, 2 day, 3 hour, 4 minute, 5 seconds and 6 timezone. A slot
        // left null is a component the value does not have.
        var parts = new AtomicValue[7];
        if (value is DateTimeValue dt) {
            date(parts, dt.getYear(), dt.getMonth(), dt.getDay());
            time(parts, dt.getHour(), dt.getMinute(), dt.getSecond(), dt.getNanosecond());
        } else if (value is TimeValue t) {
            time(parts, t.getHour(), t.getMinute(), t.getSecond(), t.getNanosecond());
        } else {
            var g = (GDateValue)value;
            // Each partial type fills only its own fields. For example, gYearMonth gets year and
            // month, and gMonthDay gets month and day.
            date(parts, g is GMonthValue || g is GMonthDayValue || g is GDayValue ? null : g.getYear(),
                g is GYearValue || g is GDayValue ? null : g.getMonth(),
                g is DateValue || g is GMonthDayValue || g is GDayValue ? g.getDay() : null);
        }
        if (value.hasTimezone()) {
            // The timezone offset in minutes becomes milliseconds. For example, +05:30 is 330
            // minutes, which is 19800000 ms.
            parts[6] = DayTimeDurationValue.fromMilliseconds(value.getTimezoneInMinutes() * 60000L);
        }
        return DateTimeRecordFn.makeRecord(parts);
    }

    private static void date(AtomicValue[] parts, int? year, int? month, int? day) {
        parts[0] = year == null ? null : Int64Value.makeIntegerValue(year.Value);
        parts[1] = month == null ? null : Int64Value.makeIntegerValue(month.Value);
        parts[2] = day == null ? null : Int64Value.makeIntegerValue(day.Value);
    }

    private static void time(AtomicValue[] parts, int hour, int minute, int second, int nanos) {
        parts[3] = Int64Value.makeIntegerValue(hour);
        parts[4] = Int64Value.makeIntegerValue(minute);
        // A fractional second becomes an exact decimal: 5 s and 250000000 ns give 5250000000 ×
        // 10^-9 = 5.25. The long cast keeps second × 10^9 from overflowing int.
        parts[5] = nanos == 0 ? Int64Value.makeIntegerValue(second)
            : new BigDecimalValue(new BigDecimal((long)second * 1000000000 + nanos, -9));
    }
}
