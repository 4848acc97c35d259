using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.qt4.csv;

/// <summary>
/// fn:csv-to-xml: CSV text as a document whose fn:csv element holds a fn:columns element listing
/// the column names (only when there are names), and a fn:rows element with one fn:row per row and
/// one fn:field per field; a field whose column has a name carries it in a column attribute.
/// </summary>
public class CsvToXml : CsvFunction {
    public static readonly OptionsParameter OPTION_DETAILS = extendedOptions();

    public override Sequence call(XPathContext context, Sequence[] arguments) {
        var input = (StringValue)arguments[0].head();
        if (input == null) {
            return EmptySequence.INSTANCE;
        }
        var options = arguments.Length > 1 ? (MapItem)arguments[1].head() : null;
        var values = getDetails().optionDetails.processSuppliedOptions(options ?? EmptyMap.INSTANCE_40, context, 40);
        CsvOptionsParameterValidator.validate(values);
        var generator = new CsvRecordGenerator(values);
        // The whole input is parsed before any output, because the columns element comes first and
        // needs the column names.
        generator.process(CsvParser.parse(input, values));

        Builder builder = context.getController().makeBuilder();
        // The result document takes the static base URI as its base URI.
        builder.setBaseURI(getStaticBaseUriString());
        var o = new ComplexContentOutputter(builder);
        o.open();
        o.startDocument(0);
        start(o, "csv");
        var columns = generator.getColumns();
        // With no column names there is no columns element, only rows.
        if (columns.Count > 0) {
            start(o, "columns");
            foreach (UnicodeString name in columns) {
                start(o, "column");
                o.characters(name, Loc.NONE, 0);
                o.endElement();
            }
            o.endElement();
        }
        start(o, "rows");
        foreach (var row in generator.getRows()) {
            start(o, "row");
            int i = 0;
            foreach (GroundedValue field in row.members()) {
                // Started without the start helper because the column attribute must be added
                // before startContent.
                o.startElement(name("field"), Untyped.INSTANCE, Loc.NONE, 0);
                // Fields beyond the named columns, or under an empty name, get no column
                // attribute.
                if (i < columns.Count && !columns[i].isEmpty()) {
                    o.attribute(new NoNamespaceName("column"), BuiltInAtomicType.UNTYPED_ATOMIC, columns[i].ToString(), Loc.NONE, 0);
                }
                o.startContent();
                o.characters(field.getUnicodeStringValue(), Loc.NONE, 0);
                o.endElement();
                i++;
            }
            o.endElement();
        }
        // These close rows, then csv, in that order.
        o.endElement();
        o.endElement();
        o.endDocument();
        o.close();
        return builder.getCurrentRoot();
    }

    private static NodeName name(string local) => new FingerprintedQName("", NamespaceUri.FN, local);

    private static void start(Outputter o, string local) {
        o.startElement(name(local), Untyped.INSTANCE, Loc.NONE, 0);
        o.startContent();
    }
}
