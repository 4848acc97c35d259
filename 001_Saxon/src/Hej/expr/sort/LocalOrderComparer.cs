namespace Saxon.Hej.expr.sort
{
    using Saxon.Hej.om;

    /// <summary>Orders nodes known to be in the same tree by document order.</summary>
    public class LocalOrderComparer : ItemOrderComparer
    {
        private static readonly LocalOrderComparer instance = new LocalOrderComparer();

        public static LocalOrderComparer getInstance()
        {
            return instance;
        }

        public int compare(NodeInfo a, NodeInfo b)
        {
            return a.compareOrder(b);
        }
    }
}
