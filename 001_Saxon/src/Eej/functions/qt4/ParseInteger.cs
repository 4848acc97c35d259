/*
 * Parses an integer from a string in a given radix. The ignorable characters are stripped first,
 * then the rest is parsed as an integer of any size.
 */
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.functions;
using Saxon.Hej.@value;
using Saxon.Ejava.lang;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.functions.qt4;

    public class ParseInteger : SystemFunction {

    /// <summary>
    /// Characters deleted from the input before parsing, by translating them to nothing.
    /// </summary>
    public static StringValue ignorables =
            new StringValue(new Twine8(new byte[]{9, 10, 13, 32, 95}));

    public override Sequence call(XPathContext context, Sequence[] arguments) {
        StringValue lexical = (StringValue) arguments[0].head();
        if (lexical == null) {
            return EmptySequence.INSTANCE;
        }
        int radix = 10;
        // The radix argument is optional and may be empty; in either case the radix stays 10. A
        // supplied value outside 2..36 fails with FORG0011.
        if (arguments.Length == 2) {
            IntegerValue rad = (IntegerValue)arguments[1].head();
            if (rad != null) {
                if (rad.compareTo(2) < 0 || rad.compareTo(36) > 0) {
                    throw new XPathException("Radix in parse-integer must be in range 2..36", "FORG0011");
                }
                radix = (int)rad.longValue();
            }
        }
        string lex3 = Translate.translate(lexical, ignorables, StringValue.EMPTY_STRING).getStringValue();
        try {
            // For "ff" in radix 16 this yields 255. Digits that are not valid for the radix fail
            // with FORG0012, and the error reports the input as supplied, before stripping.
            return IntegerValue.makeIntegerValue(BigIntegerUtils.ValueOf(lex3, radix));
        } catch (NumberFormatException) {
            throw new XPathException("Cannot parse integer '" + lexical.getStringValue() + "'", "FORG0012");
        }
    }
}
