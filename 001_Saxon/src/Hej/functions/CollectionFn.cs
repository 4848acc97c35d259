namespace Saxon.Hej.functions
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;

    /// <summary>
    /// fn:collection($uri?): the documents of the collection that the collection finder gives for the
    /// URI (resolved against the static base URI), or of the default collection; each is loaded through
    /// the document pool, so the result is the same throughout an execution.
    /// </summary>
    public class CollectionFn : SystemFunction
    {
        /// <summary>The URI of the collection that is always empty.</summary>
        public const string EMPTY_COLLECTION_URI = "http://www.w3.org/2005/xpath-functions/collection/empty";

        public static readonly ResourceCollection EMPTY_COLLECTION = new EmptyCollection();

        private class EmptyCollection : ResourceCollection
        {
            public string getCollectionURI() => EMPTY_COLLECTION_URI;

            public IEnumerable<string> getResourceURIs(XPathContext context) => new string[0];
        }

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            List<Item> result = new List<Item>();
            foreach (string uri in findCollection(this, context, arguments).getResourceURIs(context))
            {
                result.Add(DocumentFn.makeDoc(uri, null, getRetainedStaticContext()?.getPackageData(), context.getConfiguration().getParseOptions(), context, null, false));
            }
            return SequenceExtent.makeSequenceExtent(result);
        }

        /// <summary>
        /// The collection named by the optional argument, or the default collection.
        /// FODC0004 for an invalid URI; FODC0002 if there is no default collection or no such collection.
        /// </summary>
        internal static ResourceCollection findCollection(SystemFunction f, XPathContext context, Sequence[] arguments)
        {
            Item arg = arguments.Length == 0 ? null : arguments[0].head();
            string uri = arg == null ? context.getController().getDefaultCollection() : arg.getStringValue();
            if (uri == null)
            {
                throw new XPathException("No default collection has been defined", "FODC0002", context);
            }
            if (arg != null)
            {
                try
                {
                    uri = DocumentFn.resolveURI(uri, f.getStaticBaseUriString(), null);
                }
                catch (XPathException e)
                {
                    throw new XPathException("Invalid collection URI " + uri + ": " + e.Message, e.getErrorCodeQName().getLocalPart() == "FODC0005" ? "FODC0004" : "FODC0002", context);
                }
            }
            if (uri == EMPTY_COLLECTION_URI)
            {
                return EMPTY_COLLECTION;
            }
            CollectionFinder finder = context.getController().getCollectionFinder();
            if (finder == null)
            {
                throw new XPathException("No collection finder is available for " + uri, "FODC0002", context);
            }
            return finder(context, uri);
        }
    }
}
