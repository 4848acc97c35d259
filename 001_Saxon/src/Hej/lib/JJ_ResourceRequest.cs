namespace Saxon.Hej.lib
{
    using Saxon.Ejavax.xml.transform;

    /// <summary>
    /// A request for a resource (a document, schema, stylesheet module, text or binary file), passed to
    /// resource resolvers. The public API has its own ResourceRequest; this is the engine's.
    /// </summary>
    public class JJ_ResourceRequest
    {
        /// <summary>The nature of a request for an XML Schema document.</summary>
        public const string XSD_NATURE = "http://www.w3.org/2001/XMLSchema";

        /// <summary>The URI of the resource, normally absolute.</summary>
        public string uri;
        /// <summary>The base URI against which the relative URI was resolved, if known.</summary>
        public string baseUri;
        /// <summary>The URI as written, before resolution, if known.</summary>
        public string relativeUri;
        /// <summary>A URI saying what kind of resource is wanted, for example <see cref="XSD_NATURE"/>.</summary>
        public string nature;
        /// <summary>A URI saying why the resource is wanted, for example "http://www.rddl.org/purposes#validation".</summary>
        public string purpose;
        /// <summary>True if <see cref="uri"/> is a namespace URI (such as a schema target namespace) rather than a location.</summary>
        public bool uriIsNamespace;

        /// <summary>
        /// Ask each resolver in turn (skipping nulls) and return the first Source one of them gives;
        /// null if none does.
        /// </summary>
        public Source resolve(params JJ_ResourceResolver[] resolvers)
        {
            foreach (JJ_ResourceResolver resolver in resolvers)
            {
                Source s = resolver?.resolve(this);
                if (s != null)
                {
                    return s;
                }
            }
            return null;
        }
    }
}
