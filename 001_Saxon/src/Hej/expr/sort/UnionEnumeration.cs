namespace Saxon.Hej.expr.sort
{
    using Saxon.Hej.om;
    using Saxon.Hej.trans;

    /// <summary>The union of two node sequences, each in order without duplicates: a merge in that order, without duplicates.</summary>
    public class UnionEnumeration : SequenceIterator
    {
        private readonly SequenceIterator e1;
        private readonly SequenceIterator e2;
        private readonly ItemOrderComparer comparer;
        private NodeInfo nextNode1;
        private NodeInfo nextNode2;

        public UnionEnumeration(SequenceIterator p1, SequenceIterator p2, ItemOrderComparer comparer)
        {
            e1 = p1;
            e2 = p2;
            this.comparer = comparer;
            nextNode1 = nextNode(e1);
            nextNode2 = nextNode(e2);
        }

        /// <summary>
        /// This is shared by union, intersect and except. Null marks the end of the input; any
        /// non-node item raises XPTY0004.
        /// </summary>
        internal static NodeInfo nextNode(SequenceIterator iter)
        {
            Item item = iter.next();
            if (item == null || item is NodeInfo)
            {
                return (NodeInfo)item;
            }
            throw new XPathException("Operands of union, intersect and except must be nodes", "XPTY0004");
        }

        public Item next()
        {
            // Both inputs are exhausted.
            if (nextNode1 == null && nextNode2 == null)
            {
                return null;
            }
            // An exhausted side counts as later, so the other side drains in order.
            int c = nextNode1 == null ? 1 : nextNode2 == null ? -1 : comparer.compare(nextNode1, nextNode2);
            NodeInfo result = c <= 0 ? nextNode1 : nextNode2;
            // When c == 0 both sides advance, so a node present in both inputs is returned once.
            if (c <= 0)
            {
                nextNode1 = nextNode(e1);
            }
            if (c >= 0)
            {
                nextNode2 = nextNode(e2);
            }
            return result;
        }

        public void close()
        {
            e1.close();
            e2.close();
        }
    }
}
