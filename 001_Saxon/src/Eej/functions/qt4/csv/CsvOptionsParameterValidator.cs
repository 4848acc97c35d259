/*
 * Checks processed CSV options before they are used and throws an XPathException at the first
 * problem found. The static validate wraps the options map in an instance and runs the checks in a
 * fixed order: delimiters, filter-columns, number-of-columns, then column-names. The integer
 * checks share a consumer built by verifyPositiveInteger. Its FOCV0005 error comes from a
 * supplier, so the message is built only on failure.
 */
using System;
using System.Collections.Generic;
using Saxon.Ejava.util.function;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.functions.qt4.csv;

internal class CsvOptionsParameterValidator
{
    private readonly IDictionary<string, GroundedValue> options;

        internal CsvOptionsParameterValidator(IDictionary<string, GroundedValue> options)
{
    this.options = options;
}

/// <summary>
/// Called after dynamic argument checking, before the options are used. Checks the
/// supplied CSV options and throws on the first invalid one.
/// </summary>
/// <param name="options">the processed CSV options</param>
/// <exception cref="XPathException">Containing information of the culprit argument</exception>

public static void validate(IDictionary<string, GroundedValue> options)
{

    new CsvOptionsParameterValidator(options).validate();
}

public bool validate()
{
    // Each check either returns true or throws. The && chain therefore runs every check in order
    // and stops only at an exception.
    return ensureMutuallyExclusiveOptionsOk()
            && ensureDelimitersValid()
            && ensureFilterColumnsValid()
            && ensureNumberOfColumnsValid()
            && ensureColumnNamesValid();
}

private bool nonEmpty(string key)
{
    // An absent key counts as an empty sequence, so it reports false.
    return MapUtils.GetOrDefault(options, key, EmptySequence.INSTANCE).getLength() > 0;
}

private bool ensureMutuallyExclusiveOptionsOk()
{
    return true;
}

private bool ensureDelimitersValid()
{
    var fieldDelim = (StringValue)MapUtils.Get(options, "field-delimiter");
    var rowDelim = (StringValue)MapUtils.Get(options, "row-delimiter");
    var quote = (StringValue)MapUtils.Get(options, "quote-character");

    // Each delimiter must be exactly one character long; an empty or longer string raises
    // FOCV0002.
    if (fieldDelim.getUnicodeStringValue().length() != 1) {
        throw new XPathException("CSV options: field-delimiter must be a single character", "FOCV0002");
    }
    if (quote.getUnicodeStringValue().length() != 1) {
        throw new XPathException("CSV options: quote-character must be a single character", "FOCV0002");
    }
    if (rowDelim.getUnicodeStringValue().length() != 1) {
        throw new XPathException("CSV options: row-delimiter must be a single character", "FOCV0002");
    }
    var delimiters = new HashSet<UnicodeString>(3);
    delimiters.Add(fieldDelim.getUnicodeStringValue());
    delimiters.Add(rowDelim.getUnicodeStringValue());
    delimiters.Add(quote.getUnicodeStringValue());
    // The set keeps only distinct strings, so reuse shows as a smaller count. For example,
    // field-delimiter "," with quote-character "," leaves two entries and gives FOCV0003.
    if (delimiters.Count != 3) {
        throw new XPathException("CSV options: The same delimiter is used in multiple roles", "FOCV0003");
    }
    return true;
}

private bool ensureFilterColumnsValid()
{
    // Only checked when filter-columns is present; otherwise it passes.
    if (!options.ContainsKey("filter-columns")) {
        return true;
    }
    GroundedValue filterColumns = MapUtils.Get(options, "filter-columns");
    GroundedValue filterColumnsForced = filterColumns.materialize();
    Supplier<XPathException> exceptionSupplier = invalidPositiveIntegerOptionException(filterColumnsForced, "filter-columns");
    try {
        // Every item is fed to the integer check. An UncheckedXPathException raised during the
        // walk is unwrapped so the caller gets the XPathException.
        SequenceTool.supply(filterColumnsForced.iterate(), verifyPositiveInteger(exceptionSupplier));

    } catch (UncheckedXPathException e) {
        throw e.getXPathException();
    }
    return true;
}

private bool ensureNumberOfColumnsValid()
{
    if (!options.ContainsKey("number-of-columns")) {
        return true;
    }
    // Only the first item of the value is atomized and checked. If its primitive type is not
    // integer, no further check is made here.
    var numOfColsVal = (AtomicValue) MapUtils.Get(options, "number-of-columns").head().atomize().head();
    if (numOfColsVal.getPrimitiveType() == BuiltInAtomicType.INTEGER) {
        Supplier<XPathException> exceptionSupplier = invalidPositiveIntegerOptionException(numOfColsVal, "number-of-columns");
        verifyPositiveInteger(exceptionSupplier)(numOfColsVal);
    }
    return true;
}

private bool ensureColumnNamesValid()
{
    if (!options.ContainsKey("column-names")) {
        return true;
    }
    Item maybeAssociativeArray = MapUtils.Get(options, "column-names").head();
    // Only a map value is checked, using the first item of each entry's value. Any other kind of
    // value passes unchanged.
    if (maybeAssociativeArray.getGenre() == Genre.MAP) {
        IterationUtils.forEach(
                ((MapItem)maybeAssociativeArray).keyValuePairs(), kvPair => {
                        // The error depicts the whole map rather than the failing entry.
                        Supplier<XPathException> exceptionSupplier = invalidPositiveIntegerOptionException(maybeAssociativeArray, "column-names");
                        verifyPositiveInteger(exceptionSupplier)(kvPair.value.head());
                });
    }
    // validating ok. in all other cases ignore
    return true;
}

private ItemConsumer<Item> verifyPositiveInteger(Supplier<XPathException> exceptionSupplier)

{
    return maybeNumber => {
        // Null items are skipped rather than rejected.
        if (maybeNumber == null) {
            return;
        }
        // A non-integer primitive type fails, and so does an integer whose asSubscript is -1. The
        // cast assumes each item is atomic.
        if (((AtomicValue) maybeNumber).getPrimitiveType() != BuiltInAtomicType.INTEGER) {
            throw exceptionSupplier.Invoke();
        }
        if (maybeNumber is IntegerValue integer && integer.asSubscript() == -1) {
            throw exceptionSupplier.Invoke();
        }
    };
}

/// <summary>
/// Produces a supplier, so the message, with its depiction of the value, is built only if a check
/// fails.
/// </summary>
private Supplier<XPathException> invalidPositiveIntegerOptionException(Sequence actual, String key) {
    return invalidOptionException(actual, key, "Must be a sequence of positive (>0) integers.", "FOCV0005");
}

private Supplier<XPathException> invalidOptionException(Sequence actual, String key, String message, String code)
{
    return () => new XPathException("Invalid option " + key + "=" + Err.depictSequence(actual) + ". " + message, code);
}
}
