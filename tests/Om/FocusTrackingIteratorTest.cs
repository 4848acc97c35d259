using System.Collections.Generic;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.tree.tiny;
using Saxon.Hej.type;
using Saxon.Hej.type.gnode;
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
            // Mapping "b" to null drops it, so the focus sees a, c, d.
            SequenceIterator dropB = new ItemMappingIterator(source, ItemMapper.of(i => i.getStringValue() == "b" ? null : i));
            FocusTrackingIterator focus = new FocusTrackingIterator(dropB);

            Assert.Equal(0, focus.position());
            Assert.Equal("a", focus.next().getStringValue());
            // The source cannot look ahead, so hasNext must read "c" early and still return it
            // from the next call.
            Assert.True(focus.hasNext());
            Assert.Equal("c", focus.next().getStringValue());
            Assert.Equal(2, focus.position());
            // getLength reads to the end, yet the position is kept and "d" is still returned next.
            Assert.Equal(3, focus.getLength());
            Assert.Equal("d", focus.next().getStringValue());
            Assert.False(focus.hasNext());
            Assert.Null(focus.next());
            // After the end, position becomes -1 and current becomes null, while the length stays
            // 3.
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
                // Returning null for the empty string skips that item in the flattened output.
                return parts.Count == 0 ? null : new Saxon.Hej.tree.iter.ListIterator.Of<Item>(parts);
            }));
            Assert.Equal("a b c", SequenceTool.stringify(new LazySequence(chars)));
        }
    

        [Fact]
        public void SiblingPositionCountsMatchingPrecedingSiblingsUpToMax()
        {
            // <r><a/>t<b/><a/><a/></r>
            TinyBuilder b = new TinyBuilder(new PipelineConfiguration(new Configuration()));
            b.open();
            b.startElement(new NoNamespaceName("r"), Untyped.INSTANCE, EmptyAttributeMap.INSTANCE, NamespaceMap.emptyMap(), Loc.NONE, 0);
            foreach (string name in new[] { "a", "t", "b", "a", "a" })
            {
                // "t" stands for a text node rather than an element.
                if (name == "t")
                {
                    b.characters(StringView.of("t"), Loc.NONE, 0);
                    continue;
                }
                b.startElement(new NoNamespaceName(name), Untyped.INSTANCE, EmptyAttributeMap.INSTANCE, NamespaceMap.emptyMap(), Loc.NONE, 0);
                b.endElement();
            }
            b.endElement();
            b.close();
            List<NodeInfo> kids = new List<NodeInfo>(b.getCurrentRoot().children());
            FocusTrackingIterator focus = new FocusTrackingIterator(b.getCurrentRoot().iterateChildAxis(null));
            NamedXNodeType a = NamedXNodeType.make(Saxon.Hej.type.Type.ELEMENT, NamespaceUri.NULL, "a", b.getConfiguration());
            // Only element siblings are counted: the text node reports 2, the same as the b after
            // it, and each a after it moves the count on by one.
            Assert.Equal(new[] { 1, 2, 2, 3, 4 }, kids.ConvertAll(k => focus.getSiblingPosition(k, NodeKindType.ELEMENT, 10)));
            // The named type counts only elements named a, so the last a is the third.
            Assert.Equal(3, focus.getSiblingPosition(kids[4], a, 10));
            // The result is capped at the max argument, 2.
            Assert.Equal(2, focus.getSiblingPosition(kids[4], a, 2));
            Assert.Equal(2, focus.getSiblingPosition(kids[3], a, 10));
        }
    }
}
