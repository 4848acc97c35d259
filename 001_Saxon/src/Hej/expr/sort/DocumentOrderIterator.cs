namespace Saxon.Hej.expr.sort
{
    using System.Collections.Generic;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;

    /// <summary>Delivers the nodes of a sequence in document order with duplicates removed; XPTY0004 if an item is not a node.</summary>
    public class DocumentOrderIterator : SequenceIterator
    {
        private readonly List<NodeInfo> nodes = new List<NodeInfo>();
        private int index;

        public DocumentOrderIterator(SequenceIterator @base, ItemOrderComparer comparer)
        {
            Item item;
            while ((item = @base.next()) != null)
            {
                if (!(item is NodeInfo node))
                {
                    throw new XPathException("A sequence sorted into document order must contain only nodes", "XPTY0004");
                }
                nodes.Add(node);
            }
            List<NodeInfo> sorted = new List<NodeInfo>(nodes.Count);
            NodeInfo[] all = nodes.ToArray();
            global::System.Array.Sort(all, (a, b) => comparer.compare(a, b));
            foreach (NodeInfo n in all)
            {
                if (sorted.Count == 0 || comparer.compare(sorted[sorted.Count - 1], n) != 0)
                {
                    sorted.Add(n);
                }
            }
            nodes.Clear();
            nodes.AddRange(sorted);
        }

        public Item next() => index < nodes.Count ? nodes[index++] : null;

        public void close()
        {
        }
    }
}
