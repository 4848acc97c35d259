using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.qt4.csv;

/// <summary>fn:csv-to-arrays: the rows of CSV text, each an array of its fields as strings.</summary>
public class CsvToArrays : CsvFunction {
    public static readonly OptionsParameter OPTION_DETAILS = coreOptions();

    public override Sequence call(XPathContext context, Sequence[] arguments) {
        var input = (StringValue)arguments[0].head();
        if (input == null) {
            return EmptySequence.INSTANCE;
        }
        var options = arguments.Length > 1 ? (MapItem)arguments[1].head() : null;
        // A missing options argument is processed as an empty map, so the defaults apply before
        // validation.
        var values = getDetails().optionDetails.processSuppliedOptions(options ?? EmptyMap.INSTANCE_40, context, 40);
        CsvOptionsParameterValidator.validate(values);
        // Rows are produced as the result is read, not all at once.
        return new LazySequence(CsvParser.parse(input, values));
    }
}
