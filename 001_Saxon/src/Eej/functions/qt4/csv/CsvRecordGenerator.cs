using System.Collections.Generic;
using System.Linq;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.ma.arrays;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.functions.qt4.csv;

/// <summary>
/// Makes the parsed CSV record (columns, column-index, rows, get) from the parsed rows, applying the
/// header, select-columns and trim-rows options.
/// </summary>
public class CsvRecordGenerator {
    private readonly IDictionary<string, GroundedValue> options;

    public CsvRecordGenerator(IDictionary<string, GroundedValue> options) {
        this.options = options;
    }

    private List<UnicodeString> columns = new List<UnicodeString>();
    private List<ArrayItem> rows;

    /// <summary>The column names: from the header option, or the first row when header is true; none otherwise.</summary>
    public List<UnicodeString> getColumns() => columns;

    /// <summary>The data rows, with the selected columns, trimmed or padded if trim-rows is set.</summary>
    public List<ArrayItem> getRows() => rows;

    /// <summary>Applies the options to the rows, filling in the column names and data rows.</summary>
    public void process(SequenceIterator rowIterator) {
        var all = new List<ArrayItem>();
        for (Item r; (r = rowIterator.next()) != null;) {
            all.Add((ArrayItem)r);
        }
        GroundedValue header = MapUtils.GetOrDefault(options, "header", BooleanValue.FALSE);
        if (header.head() is BooleanValue b) {
            if (b.getBooleanValue() && all.Count > 0) {
                columns = fields(all[0]);
                all.RemoveAt(0);
            }
        } else {
            columns = header.asIterable().Select(i => i.getUnicodeStringValue()).ToList();
        }
        var selected = MapUtils.GetOrDefault(options, "select-columns", EmptySequence.INSTANCE).asIterable()
            .Select(i => (int)((IntegerValue)i).longValue()).ToList();
        bool trim = MapUtils.GetOrDefault(options, "trim-rows", BooleanValue.FALSE).effectiveBooleanValue();
        if (selected.Count > 0) {
            columns = pick(columns, selected);
        }
        int width = columns.Count > 0 ? columns.Count : all.Count > 0 ? select(all[0], selected).Count : 0;
        rows = all.Select(r => {
            List<UnicodeString> f = select(r, selected);
            if (trim) {
                f = f.Take(width).Concat(Enumerable.Repeat<UnicodeString>(EmptyUnicodeString.getInstance(), width - System.Math.Min(width, f.Count))).ToList();
            }
            return (ArrayItem)new StringArrayItem(f);
        }).ToList();
    }

    private static List<UnicodeString> fields(ArrayItem row) => row.members().Select(m => m.getUnicodeStringValue()).ToList();

    private static List<UnicodeString> select(ArrayItem row, List<int> selected) =>
        selected.Count == 0 ? fields(row) : pick(fields(row), selected);

    private static List<UnicodeString> pick(List<UnicodeString> f, List<int> positions) =>
        positions.Select(p => p <= f.Count ? f[p - 1] : EmptyUnicodeString.getInstance()).ToList();

    /// <summary>The position (1-based) of each named column, the first if a name is repeated.</summary>
    public Dictionary<string, int> columnIndex() {
        var index = new Dictionary<string, int>();
        for (int i = 0; i < columns.Count; i++) {
            string name = columns[i].ToString();
            if (name.Length > 0 && !index.ContainsKey(name)) {
                index[name] = i + 1;
            }
        }
        return index;
    }

    /// <summary>
    /// The parsed-csv-structure-record: the column names, the column index, the rows, and a function
    /// get(row, column) giving a field by row number and column number or name ("" if absent; FOCV0004
    /// for an unknown column name).
    /// </summary>
    public MapItem fromRowSequence(SequenceIterator rowIterator) {
        process(rowIterator);
        var index = columnIndex();
        var indexMap = new StringMapBuilder(40);
        foreach (var e in index) {
            indexMap.put(StringView.tidy(e.Key), Int64Value.makeIntegerValue(e.Value));
        }
        var data = rows;
        var get = new CallableFunction((context, args) => {
            long r = ((IntegerValue)args[0].head()).longValue();
            Item c = args[1].head();
            long col;
            if (c is IntegerValue iv) {
                col = iv.longValue();
            } else if (!index.TryGetValue(c.getStringValue(), out int ci)) {
                throw new XPathException("No CSV column named '" + c.getStringValue() + "'", "FOCV0004");
            } else {
                col = ci;
            }
            return r >= 1 && r <= data.Count && col >= 1 && col <= data[(int)r - 1].arrayLength()
                ? data[(int)r - 1].get((int)col - 1) : StringValue.EMPTY_STRING;
        }, new SpecificFunctionType(new[]{BuiltInAtomicType.POSITIVE_INTEGER.one(),
            SequenceType.one(ChoiceItemType.of(BuiltInAtomicType.POSITIVE_INTEGER, BuiltInAtomicType.STRING))}, SequenceType.SINGLE_STRING));
        var record = new StringMapBuilder(40);
        record.put(new Twine8("columns"), SequenceExtent.makeSequenceExtent(columns.Select(n => new StringValue(n)).ToList()));
        record.put(new Twine8("column-index"), indexMap.getCompletedMap());
        record.put(new Twine8("rows"), SequenceExtent.makeSequenceExtent(data));
        record.put(new Twine8("get"), get);
        return record.getCompletedMap();
    }
}
