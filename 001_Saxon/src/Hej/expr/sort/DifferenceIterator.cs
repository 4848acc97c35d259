namespace Saxon.Hej.expr.sort
{
    using Saxon.Hej.om;

    /// <summary>The nodes of the first of two node sequences (each in order without duplicates) that are not in the second.</summary>
    public class DifferenceIterator : SequenceIterator
    {
        private readonly SequenceIterator e1;
        private readonly SequenceIterator e2;
        private readonly ItemOrderComparer comparer;
        private NodeInfo nextNode1;
        private NodeInfo nextNode2;

        public DifferenceIterator(SequenceIterator p1, SequenceIterator p2, ItemOrderComparer comparer)
        {
            e1 = p1;
            e2 = p2;
            this.comparer = comparer;
            // The first node of each input is read here, so a non-node item raises XPTY0004 at
            // construction.
            nextNode1 = UnionEnumeration.nextNode(e1);
            nextNode2 = UnionEnumeration.nextNode(e2);
        }

        public Item next()
        {
            while (nextNode1 != null)
            {
                // Once the second input is exhausted, every remaining node of the first input is
                // kept.
                int c = nextNode2 == null ? -1 : comparer.compare(nextNode1, nextNode2);
                if (c < 0)
                {
                    NodeInfo result = nextNode1;
                    nextNode1 = UnionEnumeration.nextNode(e1);
                    return result;
                }
                // A node present in both inputs is dropped from the first input and never
                // returned.
                if (c == 0)
                {
                    nextNode1 = UnionEnumeration.nextNode(e1);
                }
                // When c > 0, nextNode2 precedes every later node of the first input, so it can
                // match none of them.
                nextNode2 = UnionEnumeration.nextNode(e2);
            }
            return null;
        }

        public void close()
        {
            // Both inputs are closed, whichever one ran out.
            e1.close();
            e2.close();
        }
    }
}
