using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Impl.DataModel;
using Xunit;

namespace Saxon.Tests.Om
{
    public class FocusTrackingIteratorTest
    {
        [Fact]
        public void PositionAndLastOverAnIteratorThatCannotTellItsLength()
        {
            // AxisIteratorOverEnumerator neither looks ahead nor knows its length, so the focus
            // has to buffer the rest of the sequence without losing its place.
            string[] values = { "a", "b", "c", "d" };
            SequenceIterator source = new AxisIteratorOverEnumerator<string>(((IEnumerable<string>)values).GetEnumerator(), v => new TestNode(v));
            SequenceIterator dropB = new ItemMappingIterator(source, ItemMapper.of(i => i.getStringValue() == "b" ? null : i));
            FocusTrackingIterator focus = new FocusTrackingIterator(dropB);

            Assert.Equal(0, focus.position());
            Assert.Equal("a", focus.next().getStringValue());
            Assert.True(focus.hasNext());
            Assert.Equal("c", focus.next().getStringValue());
            Assert.Equal(2, focus.position());
            Assert.Equal(3, focus.getLength());
            Assert.Equal("d", focus.next().getStringValue());
            Assert.False(focus.hasNext());
            Assert.Null(focus.next());
            Assert.Equal(-1, focus.position());
            Assert.Null(focus.current());
            Assert.Equal(3, focus.getLength());
        }

        [Fact]
        public void MappingIteratorFlattensAndSkipsEmptyResults()
        {
            SequenceIterator source = new AxisIteratorOverEnumerator<string>(((IEnumerable<string>)new[] { "ab", "", "c" }).GetEnumerator(), v => new TestNode(v));
            SequenceIterator chars = MappingIterator.map(source, new SequenceMapper.Lambda(item =>
            {
                List<Item> parts = new List<Item>();
                foreach (char c in item.getStringValue())
                {
                    parts.Add(new TestNode(c.ToString()));
                }
                return parts.Count == 0 ? null : new Saxon.Hej.tree.iter.ListIterator.Of<Item>(parts);
            }));
            Assert.Equal("a b c", SequenceTool.stringify(new LazySequence(chars)));
        }
    }
}
