using System.Collections.Generic;
using System.Linq;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.tree.iter;
using Saxon.Hej.value;
using Xunit;

namespace Saxon.Tests.Om
{
    /// <summary>A node-like item with a fixed string value, enough to exercise the sequence rules.</summary>
    internal class TestNode : GNode
    {
        private readonly string value;
        public TestNode(string value) { this.value = value; }
        public Genre getGenre() => Genre.XNODE;
        public AtomicSequence atomize() => AtomicArray.EMPTY_ATOMIC_ARRAY;
        public UnicodeString getUnicodeStringValue() => StringView.of(value);
        public int getNodeKind() => 3;
        public GNode getParent() => null;
        /// <summary>
        /// Every pair of test nodes compares as equal in order, so nothing here may rely on
        /// document order.
        /// </summary>
        public int compareOrder(GNode other) => 0;
        public SequenceIterator iterateChildAxis(NodePredicate predicate) => EmptyIterator.INSTANCE;
        public SequenceIterator iterateDescendantAxis(NodePredicate predicate) => EmptyIterator.INSTANCE;
        public SequenceIterator iterateFollowingAxis(NodePredicate predicate) => EmptyIterator.INSTANCE;
        public SequenceIterator iterateFollowingSiblingAxis(NodePredicate predicate) => EmptyIterator.INSTANCE;
        public SequenceIterator iteratePrecedingAxis(NodePredicate predicate) => EmptyIterator.INSTANCE;
        public SequenceIterator iteratePrecedingSiblingAxis(NodePredicate predicate) => EmptyIterator.INSTANCE;
        public override string ToString() => value;
    }

    /// <summary>
    /// An item of function genre, used only to make the effective boolean value fail.
    /// </summary>
    internal class TestFunction : Item
    {
        public Genre getGenre() => Genre.FUNCTION;
        public AtomicSequence atomize() => AtomicArray.EMPTY_ATOMIC_ARRAY;
        public UnicodeString getUnicodeStringValue() => StringView.of("f");
    }

    public class SequenceExtentTest
    {
        private static List<Item> Items(params string[] values) => values.Select(v => (Item)new TestNode(v)).ToList();

        [Fact]
        public void ExtentSlicingReductionAndEffectiveBooleanValue()
        {
            // An empty list gives the shared empty sequence, and a single item is returned as
            // itself.
            Assert.Same(EmptySequence.INSTANCE, SequenceExtent.makeSequenceExtent(new List<Item>()));
            List<Item> one = Items("a");
            Assert.Same(one[0], SequenceExtent.makeSequenceExtent(one));

            GroundedValue abc = SequenceExtent.makeSequenceExtent(Items("a", "b", "c"));
            Assert.Equal(3, abc.getLength());
            Assert.Equal("a", abc.head().getStringValue());
            // itemAt gives null out of range at either end.
            Assert.Null(abc.itemAt(3));
            Assert.Null(abc.itemAt(-1));
            Assert.Equal("a b c", abc.getStringValue());
            // subsequence takes a zero-based start and a length, clipped to the bounds: start -1
            // with length 2 keeps only index 0.
            Assert.Equal("b c", abc.subsequence(1, 10).getStringValue());
            Assert.Equal("a", abc.subsequence(-1, 2).getStringValue());
            // A start equal to the length gives the shared empty sequence.
            Assert.Same(EmptySequence.INSTANCE, abc.subsequence(3, 1));
            Assert.Equal("a b c a", abc.concatenate(abc.itemAt(0)).getStringValue());
            // Only the first three items are shown, followed by an ellipsis.
            Assert.Equal("(node(), node(), node(), ...)", Err.depictSequence(abc.concatenate(abc)));

            Item single = abc.itemAt(1);
            // An item acts as its own one-item sequence.
            Assert.Same(single, single.subsequence(0, 1));
            Assert.Same(EmptySequence.INSTANCE, single.subsequence(1, 1));
            Assert.Equal("b", single.iterate().next().getStringValue());

            Assert.False(EmptySequence.INSTANCE.effectiveBooleanValue());
            Assert.True(abc.effectiveBooleanValue());
            Assert.True(((GroundedValue)single).effectiveBooleanValue());
            // A function item has no effective boolean value and raises FORG0006.
            XPathException e = Assert.Throws<XPathException>(() => ((GroundedValue)new TestFunction()).effectiveBooleanValue());
            Assert.Equal("FORG0006", e.getErrorCodeQName().getLocalPart());
        }

        [Fact]
        public void IteratorsStopAtTheEndAndGiveTheirResidue()
        {
            ListIterator.Of<Item> iter = new ListIterator.Of<Item>(Items("a", "b", "c"));
            // Counting the length does not use up the iterator, since "a" is still returned next.
            Assert.Equal(3, SequenceTool.getLength(iter));
            Assert.Equal("a", iter.next().getStringValue());
            // toGroundedValue takes only what is left after the current position.
            Assert.Equal("b c", SequenceTool.toGroundedValue(iter).getStringValue());
            // materialize gives the whole list, whatever the position.
            Assert.Equal("a b c", iter.materialize().getStringValue());
            iter.next();
            iter.next();
            Assert.False(iter.hasNext());
            Assert.Null(iter.next());
            // next keeps returning null once the end is passed.
            Assert.Null(iter.next());

            SequenceIterator s = SingletonIterator.makeIterator(new TestNode("x"));
            Assert.NotNull(s.next());
            Assert.Null(s.next());
            // A null item gives the shared empty iterator.
            Assert.Same(EmptyIterator.INSTANCE, SingletonIterator.makeIterator(null));

            // the lazy sequence hands out its iterator once only
            LazySequence lazy = new LazySequence(new ArrayIterator.Of<Item>(Items("a", "b").ToArray()));
            Assert.Equal("a", lazy.head().getStringValue());
            // head already used the iterator.
            Assert.Throws<UncheckedXPathException>(() => lazy.iterate());
        }
    }
}
