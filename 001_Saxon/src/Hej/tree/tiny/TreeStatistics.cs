namespace Saxon.Hej.tree.tiny
{
    /// <summary>
    /// The size statistics kept by a configuration for each purpose for which tiny trees are built,
    /// so that each kind of tree is sized from the trees built before it for the same purpose.
    /// </summary>
    public class TreeStatistics
    {
        public readonly Statistics TEMPORARY_TREE_STATISTICS = new Statistics(20, 5, 1, 200);
        public readonly Statistics RESULT_TREE_STATISTICS = new Statistics(100, 20, 5, 2000);
        public readonly Statistics FN_PARSE_STATISTICS = new Statistics(1000, 100, 20, 10000);
        public readonly Statistics ASSERTION_TREE_STATISTICS = new Statistics(10, 5, 2, 50);
    }
}
