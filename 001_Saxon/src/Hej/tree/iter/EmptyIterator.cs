namespace Saxon.Hej.tree.iter
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>An iterator over the empty sequence.</summary>
    public class EmptyIterator : LookaheadIterator, LastPositionFinder, GroundedIterator, AtomicIterator
    {
        public static readonly EmptyIterator INSTANCE = new EmptyIterator();

        /// <summary>
        /// Protected, so callers use the shared instance while subclasses remain possible.
        /// </summary>
        protected EmptyIterator()
        {
        }

        public static EmptyIterator getInstance() => INSTANCE;

        public Item next() => null;

        /// <summary>
        /// Needed because the atomic interface declares next with a different return type; both
        /// versions return null.
        /// </summary>
        AtomicValue AtomicIterator.next() => null;

        public bool supportsHasNext() => true;

        public bool hasNext() => false;

        public bool supportsGetLength() => true;

        public int getLength() => 0;

        public bool isActuallyGrounded() => true;

        /// <summary>
        /// Nothing is ever read, so the whole sequence and the residue are the same empty sequence.
        /// </summary>
        public GroundedValue materialize() => EmptySequence.INSTANCE;

        public GroundedValue getResidue() => EmptySequence.INSTANCE;
    }
}
