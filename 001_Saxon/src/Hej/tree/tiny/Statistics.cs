namespace Saxon.Hej.tree.tiny
{
    /// <summary>
    /// Running averages of the sizes of the trees built for one purpose, used to size the arrays of
    /// the next tiny tree built for that purpose.
    /// </summary>
    public class Statistics
    {
        private readonly object sync = new object();
        private int treesCreated = 5;
        private double averageNodes;
        private double averageAttributes;
        private double averageNamespaces;
        private double averageCharacters;

        public Statistics(int nodes, int attributes, int namespaces, int characters)
        {
            averageNodes = nodes;
            averageAttributes = attributes;
            averageNamespaces = namespaces;
            averageCharacters = characters;
        }

        public double getAverageNodes() => averageNodes;

        public double getAverageAttributes() => averageAttributes;

        public double getAverageNamespaces() => averageNamespaces;

        public double getAverageCharacters() => averageCharacters;

        /// <summary>Fold the sizes of a completed tree into the averages.</summary>
        public void updateStatistics(TinyTree tree)
        {
            lock (sync)
            {
                int n = treesCreated;
                averageNodes = (averageNodes * n + tree.getNumberOfNodes()) / (n + 1);
                averageAttributes = (averageAttributes * n + tree.getNumberOfAttributes()) / (n + 1);
                averageNamespaces = (averageNamespaces * n + tree.getNumberOfNamespaceMaps()) / (n + 1);
                averageCharacters = (averageCharacters * n + tree.getCharacterCount()) / (n + 1);
                if (treesCreated < 1000000)
                {
                    treesCreated++;
                }
            }
        }
    }
}
