using System.Collections.Generic;
using Saxon.Eej.functions.qt4.csv;
using Saxon.Hej.ma.arrays;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.value;
using Xunit;

namespace Saxon.Tests.Ma
{
    public class StringArrayItemTest
    {
        [Fact]
        public void CsvRowsBecomeStringArraysAndBlankRowsEmptyArrays()
        {
            // With trim-whitespace set, " a " is stored as "a".
            CsvContentHandler handler = new CsvContentHandler(new Dictionary<string, GroundedValue> { ["trim-whitespace"] = BooleanValue.TRUE });
            handler.appendField(new Twine8(" a "));
            handler.appendField(new Twine8("b"));
            handler.finishRow('\n');
            // A row whose only field is empty comes back as the shared EMPTY_ARRAY instance,
            // checked by reference.
            handler.appendField(new Twine8(""));
            handler.finishRow('\n');
            SequenceIterator rows = handler.getSequenceOfRows();
            ArrayItem first = (ArrayItem)rows.next();
            Assert.Equal(2, first.arrayLength());
            Assert.Equal("a", first.get(0).getStringValue());
            // append returns a longer array; the existing items keep their indexes.
            Assert.Equal("b", ((StringValue)first.append(new StringValue("c")).get(1)).getStringValue());
            Assert.Same(StringArrayItem.EMPTY_ARRAY, rows.next());
            // The iterator returns null once the last row is read.
            Assert.Null(rows.next());
        }
    }
}
