using System.Collections.Generic;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.functions.qt4.csv;

/// <summary>
/// Splits CSV text into rows of fields, by the field delimiter, row delimiter and quote character
/// of the options. A quoted field may hold delimiters and doubled quotes; with the default newline
/// row delimiter, CRLF and CR also end a row. FOCV0001 for text after a closing quote or a quoted
/// field that is never closed.
/// </summary>
public static class CsvParser {
    public static SequenceIterator parse(StringValue input, IDictionary<string, GroundedValue> options) {
        int field = delimiter(options, "field-delimiter");
        int row = delimiter(options, "row-delimiter");
        int quote = delimiter(options, "quote-character");
        var handler = new CsvContentHandler(options);
        UnicodeString s = input.getUnicodeStringValue();
        long len = s.length();
        var value = new UnicodeBuilder();
        long i = 0;
        while (true) {
            value.clear();
            if (i < len && s.codePointAt(i) == quote) {
                for (i++; ; i++) {
                    if (i >= len) {
                        throw new XPathException("CSV quoting error: a quoted field is not closed", "FOCV0001");
                    }
                    int c = s.codePointAt(i);
                    if (c == quote) {
                        if (i + 1 < len && s.codePointAt(i + 1) == quote) {
                            i++;
                        } else {
                            i++;
                            break;
                        }
                    }
                    value.append(c);
                }
                if (i < len && s.codePointAt(i) != field && endOfRow(s, i, row) == 0) {
                    throw new XPathException("CSV quoting error: text follows the closing quote of a field", "FOCV0001");
                }
            } else {
                while (i < len && s.codePointAt(i) != field && endOfRow(s, i, row) == 0) {
                    value.append(s.codePointAt(i++));
                }
            }
            handler.appendField(value.toUnicodeString());
            if (i >= len) {
                handler.finishRow(-1);
                return handler.getSequenceOfRows();
            }
            if (s.codePointAt(i) == field) {
                i++;
            } else {
                i += endOfRow(s, i, row);
                handler.finishRow(row);
            }
        }
    }

    private static int delimiter(IDictionary<string, GroundedValue> options, string name) =>
        MapUtils.Get(options, name).head().getUnicodeStringValue().codePointAt(0);

    /// <summary>The length of the row delimiter at position i, or 0 if there is none there.</summary>
    private static int endOfRow(UnicodeString s, long i, int row) {
        int c = s.codePointAt(i);
        if (row == '\n' && c == '\r') {
            return i + 1 < s.length() && s.codePointAt(i + 1) == '\n' ? 2 : 1;
        }
        return c == row ? 1 : 0;
    }
}
