using System.Linq;
using Saxon.Hej.ma.zeno;
using Saxon.Hej.om;
using Saxon.Hej.value;
using Xunit;

namespace Saxon.Tests.Ma
{
    public class ZenoChainTest
    {
        [Fact]
        public void ChainsArePersistentAcrossAddConcatAndSubList()
        {
            // prepend puts 1 in front of 2 and 3.
            ZenoChain<int> a = new ZenoChain<int>().add(2).add(3).prepend(1);
            ZenoChain<int> b = new ZenoChain<int>().addAll(new[] { 4, 5 });
            ZenoChain<int> ab = a.concat(b);
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, ab.ToArray());
            // concat leaves the left-hand chain unchanged.
            Assert.Equal(new[] { 1, 2, 3 }, a.ToArray());
            // subList takes start inclusive and end exclusive: indexes 2 and 3 give 3 and 4.
            Assert.Equal(new[] { 3, 4 }, ab.subList(2, 4).ToArray());
            Assert.Equal(5, ab.get(4));
            // Concatenating an empty chain returns the same instance.
            Assert.Same(a, a.concat(new ZenoChain<int>()));
        }

        [Fact]
        public void ZenoSequenceAppendsAndSlicesWithinBounds()
        {
            ZenoSequence seq = new ZenoSequence().append(Int64Value.ZERO).append(Int64Value.PLUS_ONE).append(Int64Value.MINUS_ONE);
            Assert.Equal(3, seq.getLength());
            Assert.Null(seq.itemAt(3));
            // Start -1 with length 3 covers positions -1 to 1, clipped to 0 and 1, so two items
            // remain.
            GroundedValue tail = seq.subsequence(-1, 3);
            Assert.Equal(2, tail.getLength());
            Assert.Equal("1", tail.itemAt(1).getStringValue());
            // A start past the end gives an empty result, not an error.
            Assert.Equal(0, seq.subsequence(5, 2).getLength());
            SequenceIterator it = seq.iterate();
            Assert.Same(Int64Value.ZERO, it.next());
        }
    }
}
