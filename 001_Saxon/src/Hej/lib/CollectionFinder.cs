namespace Saxon.Hej.lib
{
    using Saxon.Hej.expr;

    /// <summary>Finds the collection a collection URI names; throws XPathException if there is none.</summary>
    public delegate ResourceCollection CollectionFinder(XPathContext context, string collectionURI);
}
