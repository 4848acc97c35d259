namespace Saxon.Hej.tree.iter
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>An iterator over a sequence of exactly two items.</summary>
    public class TwoItemIterator : LookaheadIterator, LastPositionFinder, GroundedIterator
    {
        private readonly Item one;
        private readonly Item two;
        /// <summary>
        /// 0 before the first item, 1 after it, 2 when both are read. next never moves past 2, so
        /// later calls keep returning null.
        /// </summary>
        private int pos;

        public TwoItemIterator(Item one, Item two)
        {
            this.one = one;
            this.two = two;
        }

        public Item next()
        {
            switch (pos)
            {
                case 0:
                    pos = 1;
                    return one;
                case 1:
                    pos = 2;
                    return two;
                default:
                    return null;
            }
        }

        public bool supportsHasNext() => true;

        public bool hasNext() => pos < 2;

        public bool supportsGetLength() => true;

        public int getLength() => 2;

        public bool isActuallyGrounded() => true;

        public GroundedValue materialize() => SequenceExtent.makeSequenceExtent(new List<Item> { one, two });

        /// <summary>
        /// At 0 both items remain, at 1 only the second, and after that nothing.
        /// </summary>
        public GroundedValue getResidue() => pos == 0 ? materialize() : pos == 1 ? two : EmptySequence.INSTANCE;
    }
}
