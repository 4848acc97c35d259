namespace Saxon.Hej.expr.sort
{
    using Saxon.Hej.om;

    /// <summary>Orders nodes that may be in different trees: by document number, then by document order within a tree.</summary>
    public class GlobalOrderComparer : ItemOrderComparer
    {
        private static readonly GlobalOrderComparer instance = new GlobalOrderComparer();

        public static GlobalOrderComparer getInstance()
        {
            return instance;
        }

        public int compare(NodeInfo a, NodeInfo b)
        {
            if (ReferenceEquals(a, b))
            {
                return 0;
            }
            long d1 = a.getTreeInfo().getDocumentNumber(), d2 = b.getTreeInfo().getDocumentNumber();
            return d1 == d2 ? a.compareOrder(b) : d1.CompareTo(d2);
        }
    }
}
