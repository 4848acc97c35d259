namespace Saxon.Hej.resource
{
    using System.IO;
    using Saxon.Hej.expr;
    using Saxon.Hej.lib;
    using Saxon.Hej.trans;

    /// <summary>The default collection finder: a file URI naming a directory gives the collection of its files.</summary>
    public class StandardCollectionFinder
    {
        /// <summary>Throws FODC0002 if the URI names no directory.</summary>
        public ResourceCollection findCollection(XPathContext context, string collectionURI)
        {
            if (global::System.Uri.TryCreate(collectionURI, global::System.UriKind.Absolute, out global::System.Uri uri)
                && uri.IsFile && Directory.Exists(uri.LocalPath))
            {
                return new DirectoryCollection(collectionURI, uri.LocalPath);
            }
            throw new XPathException("Cannot find a collection with URI " + collectionURI + ": it is not a directory", "FODC0002");
        }
    }
}
