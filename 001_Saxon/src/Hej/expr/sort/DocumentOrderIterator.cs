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
            // The whole base is read in the constructor, so XPTY0004 is raised before any node is
            // delivered.
            Item item;
            while ((item = @base.next()) != null)
            {
                if (!(item is NodeInfo node))
                {
                    throw new XPathException("A sequence sorted into document order must contain only nodes", "XPTY0004");
                }
                nodes.Add(node);
            }
            nodes.Sort((a, b) => comparer.compare(a, b));
            int kept = 0;
            for (int i = 0; i < nodes.Count; i++)
            {
                // After sorting, duplicates sit next to each other, so the list is compacted in
                // place and the first node of each equal run is kept.
                if (kept == 0 || comparer.compare(nodes[kept - 1], nodes[i]) != 0)
                {
                    nodes[kept++] = nodes[i];
                }
            }
            // This drops the tail left by compaction: [a, a, b] keeps 2 and removes 1.
            nodes.RemoveRange(kept, nodes.Count - kept);
        }

        public Item next() => index < nodes.Count ? nodes[index++] : null;

        public void close()
        {
        }
    }
}
