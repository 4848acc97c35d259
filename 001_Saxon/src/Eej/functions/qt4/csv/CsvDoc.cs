/*
 * Implements csv-doc. It loads the resource named by the first argument as binary and decodes it
 * to text. It then processes and validates the optional options map, parses the text, and turns
 * the parsed rows into the result through CsvRecordGenerator. An empty first argument gives an
 * empty sequence before any resource is read.
 */
using System.Collections.Generic;
using System.IO;
using Saxon.Hej.expr;
using Saxon.Hej.ma.json;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.qt4.csv;

public class CsvDoc : CsvFunction

{

    /// <exception cref="XPathException"></exception>
    public override Sequence call(/*@NotNull*/ XPathContext context, Sequence[] arguments)
{
    Item input = arguments[0].head();
    if (input == null) {
        return EmptySequence.INSTANCE;
    }
    // The static base URI is passed along with the supplied location.
    var unparsed = UnparsedBinary.eval(
            context, new Sequence[]{input},  getStaticBaseUriString());
    StringValue text;
    MapItem options;
    IDictionary<string, GroundedValue> processedOptions;

    try {
        // A read or decode failure arrives as an IOException and is rethrown as FOUT1200.
        text = JsonToXMLFn.decodeBinary(context, unparsed.getBinaryValue());
    } catch (IOException e) {
        throw new
                XPathException("fn:csv-doc failed to read or decode input file" + input.getStringValue(),
                        e).withErrorCode("FOUT1200");

    }

    options = null;
    // A supplied second argument may still be empty, which is why the null check follows.
    if (arguments.Length >= 2) {
        options = (MapItem) arguments[1].head();
    }
    if (options == null) {
        // None provided by user: create an empty map
        options = EmptyMap.INSTANCE_40;
    }
    processedOptions = getDetails().optionDetails.processSuppliedOptions(options, context, 40);
    // Validation must run before the generator and parser use the options; it throws on the first
    // invalid one.
    CsvOptionsParameterValidator.validate(processedOptions);
    var rowGenerator = new CsvRecordGenerator(processedOptions);
    return rowGenerator.fromRowSequence(CsvParser.parse(text, processedOptions));
}
}
