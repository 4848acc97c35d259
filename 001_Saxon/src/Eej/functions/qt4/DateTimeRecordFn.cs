using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.qt4;

/// <summary>
/// The constructor function of the dateTime-record type: a record holding the components given
/// (year, month, day, hours, minutes, seconds, timezone); empty arguments leave their field out.
/// </summary>
public class DateTimeRecordFn : SystemFunction {
    internal static readonly string[] FIELDS = {"year", "month", "day", "hours", "minutes", "seconds", "timezone"};

    public static readonly RecordType DATE_TIME_RECORD_ITEM_TYPE = RecordType.nonExtensible(
        field(0, BuiltInAtomicType.INTEGER), field(1, BuiltInAtomicType.INTEGER), field(2, BuiltInAtomicType.INTEGER),
        field(3, BuiltInAtomicType.INTEGER), field(4, BuiltInAtomicType.INTEGER), field(5, BuiltInAtomicType.DECIMAL),
        field(6, BuiltInAtomicType.DAY_TIME_DURATION));

    private static RecordType.Field field(int i, AtomicType type) => new RecordType.Field(FIELDS[i], SequenceType.optional(type), true);

    public override Sequence call(XPathContext context, Sequence[] arguments) {
        var values = new AtomicValue[FIELDS.Length];
        for (int i = 0; i < arguments.Length; i++) {
            values[i] = (AtomicValue)arguments[i].head();
        }
        return makeRecord(values);
    }

    /// <summary>A record with an entry for each non-null value, in the order of the fields.</summary>
    internal static MapItem makeRecord(AtomicValue[] values) {
        var builder = new StringMapBuilder(40);
        for (int i = 0; i < FIELDS.Length; i++) {
            if (values[i] != null) {
                builder.put(new Twine8(FIELDS[i]), values[i]);
            }
        }
        return builder.getCompletedMap();
    }
}
