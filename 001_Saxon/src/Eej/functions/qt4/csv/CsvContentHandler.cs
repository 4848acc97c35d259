/*
 * Accumulates parsed CSV fields into rows. appendField adds fields to the current row, finishRow
 * or blankRow closes it, and getSequenceOfRows returns the finished rows as string arrays. Field
 * text is whitespace-trimmed when the trim-whitespace option is true, and economized otherwise.
 */
using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.ma.arrays;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.tree.iter;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.functions.qt4.csv;

public class CsvContentHandler {

    private readonly IList<ArrayItem> rows = new List<ArrayItem>();
    private IList<UnicodeString> currentRow;
    private readonly bool trimWhitespace;

    public CsvContentHandler(IDictionary<string, GroundedValue> options)
{
    // The options map must hold trim-whitespace as a BooleanValue, or this cast fails.
    trimWhitespace = ((BooleanValue)MapUtils.Get(options, "trim-whitespace")).getBooleanValue();
}

public void appendField(/*@NotNull*/ UnicodeString value)
{
    // The row is created lazily, so it exists only once a field has been appended.
    if (currentRow == null) {
        currentRow = new List<UnicodeString>();
    }
    currentRow.Add(trimWhitespace ? Whitespace.trim(value) : value.economize());
}

public void finishRow(int delimiter)
{
    // A field must have been appended before this call, because currentRow is null between rows.
    if (currentRow.Count == 1 && currentRow[0].isEmpty()) {
        // A row holding a single empty field is a blank row; at end of input it is dropped
        if (delimiter != -1) {
            blankRow();
        }
    } else {
        rows.Add((ArrayItem) new StringArrayItem(currentRow));
        currentRow = null;
    }
}

public void blankRow()
{
    rows.Add(StringArrayItem.EMPTY_ARRAY);
    currentRow = null;
}

public SequenceIterator getSequenceOfRows()
{
    return new ListIterator.Of<ArrayItem>(rows);
}

public int getCurrentRowSize()
{
    // Returns 0 between rows, since a finished row resets currentRow to null.
    if (currentRow != null) {
        return currentRow.Count;
    } else {
        return 0;
    }
}
}
