using System.Globalization;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.qt4;

/// <summary>
/// fn:build-dateTime: the date, time or partial date value made from the components of a
/// dateTime-record. The components present choose the type: year, month, day and hours give an
/// xs:dateTime, year-month-day an xs:date, hours an xs:time, and the other combinations of year,
/// month and day the matching g-type; missing minutes and seconds are zero. FORG0001 for another
/// combination or an invalid value.
/// </summary>
public class BuildDateTimeFn : SystemFunction {
    public override Sequence call(XPathContext context, Sequence[] arguments) {
        var record = (MapItem)arguments[0].head();
        if (record == null) {
            return EmptySequence.INSTANCE;
        }
        var p = new AtomicValue[7];
        for (int i = 0; i < 7; i++) {
            p[i] = (AtomicValue)record.get(new StringValue(DateTimeRecordFn.FIELDS[i]))?.head();
        }
        bool y = p[0] != null, m = p[1] != null, d = p[2] != null, h = p[3] != null;
        if (!h && (p[4] != null || p[5] != null)) {
            throw new XPathException("Minutes or seconds are given without hours", "FORG0001", context);
        }
        string date = (y ? year(p[0]) : "-") + (m ? "-" + two(p[1]) : y ? "" : "-") + (d ? "-" + two(p[2]) : "");
        string time = h ? two(p[3]) + ":" + (p[4] == null ? "00" : two(p[4])) + ":" + seconds(p[5]) : "";
        BuiltInAtomicType type =
            y && m && d ? (h ? BuiltInAtomicType.DATE_TIME : BuiltInAtomicType.DATE)
            : h ? (y || m || d ? null : BuiltInAtomicType.TIME)
            : y ? (d ? null : m ? BuiltInAtomicType.G_YEAR_MONTH : BuiltInAtomicType.G_YEAR)
            : m ? (d ? BuiltInAtomicType.G_MONTH_DAY : BuiltInAtomicType.G_MONTH)
            : d ? BuiltInAtomicType.G_DAY : null;
        if (type == null) {
            throw new XPathException("The components given do not make a date or time value", "FORG0001", context);
        }
        string lexical = type == BuiltInAtomicType.DATE_TIME ? date + "T" + time : type == BuiltInAtomicType.TIME ? time : date;
        if (p[6] is DurationValue tz) {
            long minutes = tz.getDays() * 1440 + tz.getHours() * 60 + tz.getMinutes();
            lexical += (minutes < 0 ? "-" : "+") + two(System.Math.Abs(minutes) / 60) + ":" + two(System.Math.Abs(minutes) % 60);
        }
        return type.getStringConverter(context.getConfiguration().getConversionRules()).convertString(StringView.tidy(lexical)).asAtomic();
    }

    private static string year(AtomicValue v) {
        long n = ((NumericValue)v).longValue();
        return (n < 0 ? "-" : "") + System.Math.Abs(n).ToString("0000", CultureInfo.InvariantCulture);
    }

    private static string two(AtomicValue v) => two(((NumericValue)v).longValue());

    private static string two(long n) => n.ToString("00", CultureInfo.InvariantCulture);

    private static string seconds(AtomicValue v) {
        if (v == null) {
            return "00";
        }
        string s = v.getStringValue();
        int dot = s.IndexOf('.');
        return (dot < 0 ? s.Length : dot) == 1 ? "0" + s : s;
    }
}
