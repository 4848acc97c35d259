/*
 * Base class for the CSV functions that declares the option sets they accept. coreOptions defines
 * the trimming, quoting and two delimiter options with their defaults. extendedOptions adds
 * header, select-columns and trim-rows on top of those.
 */
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.ma.arrays;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.tree.iter;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.functions.qt4.csv;

public abstract class CsvFunction : SystemFunction

{
    public abstract override Sequence call(XPathContext context, Sequence[] arguments);

    public static OptionsParameter coreOptions()
{
    // Defaults here are no trimming, a double-quote quote character, a newline row delimiter and a
    // comma field delimiter.
    var optionParameter = new OptionsParameter(40);
    optionParameter.addAllowedOption(
            "trim-whitespace", SequenceType.SINGLE_BOOLEAN, BooleanValue.FALSE);
    optionParameter.addAllowedOption(
            "quote-character", SequenceType.SINGLE_STRING, new StringValue("\""));
    optionParameter.addAllowedOption(
            "row-delimiter", SequenceType.SINGLE_STRING, new StringValue("\n"));
    optionParameter.addAllowedOption(
            "field-delimiter", SequenceType.SINGLE_STRING, new StringValue(","));
    return optionParameter;
}

    public static OptionsParameter extendedOptions()
{
    // Starts from a fresh core set, so each call returns a separate OptionsParameter holding all
    // seven options.
    var optionParameter = coreOptions();
    optionParameter.addAllowedOption(
            "header", SequenceType.ATOMIC_SEQUENCE, BooleanValue.FALSE);
    // select-columns takes one or more positive integers, and its default is an empty atomic
    // array.
    optionParameter.addAllowedOption(
            "select-columns", BuiltInAtomicType.POSITIVE_INTEGER.oneOrMore(),
             AtomicArray.EMPTY_ATOMIC_ARRAY);
    optionParameter.addAllowedOption("trim-rows", SequenceType.SINGLE_BOOLEAN, BooleanValue.FALSE);
    return optionParameter;
}
}
