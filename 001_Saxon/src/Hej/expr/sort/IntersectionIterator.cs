namespace Saxon.Hej.expr.sort
{
    using Saxon.Hej.om;

    /// <summary>The nodes present in both of two node sequences, each in order without duplicates.</summary>
    public class IntersectionIterator : SequenceIterator
    {
        private readonly SequenceIterator e1;
        private readonly SequenceIterator e2;
        private readonly ItemOrderComparer comparer;
        private NodeInfo nextNode1;
        private NodeInfo nextNode2;

        public IntersectionIterator(SequenceIterator p1, SequenceIterator p2, ItemOrderComparer comparer)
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
            // Once either input is exhausted, no further node can be common to both.
            while (nextNode1 != null && nextNode2 != null)
            {
                int c = comparer.compare(nextNode1, nextNode2);
                // The lower node cannot appear later in the other input, because both inputs are
                // in order, so it is skipped.
                if (c < 0)
                {
                    nextNode1 = UnionEnumeration.nextNode(e1);
                }
                else if (c > 0)
                {
                    nextNode2 = UnionEnumeration.nextNode(e2);
                }
                else
                {
                    // A common node is returned once, and both inputs move on.
                    NodeInfo result = nextNode1;
                    nextNode1 = UnionEnumeration.nextNode(e1);
                    nextNode2 = UnionEnumeration.nextNode(e2);
                    return result;
                }
            }
            return null;
        }

        public void close()
        {
            e1.close();
            e2.close();
        }
    }
}
