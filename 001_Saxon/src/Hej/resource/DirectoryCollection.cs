namespace Saxon.Hej.resource
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Saxon.Hej.expr;
    using Saxon.Hej.lib;

    /// <summary>The collection of the files in a directory, in the order of their names.</summary>
    public class DirectoryCollection : ResourceCollection
    {
        private readonly string collectionURI;
        private readonly string directory;

        public DirectoryCollection(string collectionURI, string directory)
        {
            this.collectionURI = collectionURI;
            this.directory = directory;
        }

        public string getCollectionURI() => collectionURI;

        /// <summary>
        /// Ordinal comparison keeps the order independent of culture. Only files directly in the
        /// directory are listed, each as an absolute file URI.
        /// </summary>
        public IEnumerable<string> getResourceURIs(XPathContext context) =>
            Directory.GetFiles(directory).OrderBy(f => f, global::System.StringComparer.Ordinal)
                .Select(f => new global::System.Uri(f).AbsoluteUri);
    }
}
