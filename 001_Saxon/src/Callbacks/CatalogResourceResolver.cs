namespace Saxon.Callbacks
{
    using System;
    using System.IO;
    using Saxon.Ejava.net;
    using Saxon.Ejavax.xml.transform;
    using Saxon.Ejavax.xml.transform.stream;
    using Saxon.Hej.lib;
    using Saxon.Hej.trans;
    using Resolver = XmlResolver.Resolver;
    using ResolverFeature = XmlResolver.Features.ResolverFeature;

    /// <summary>
    /// A resource resolver that maps requested URIs through OASIS XML catalogs (uri and rewriteURI
    /// entries, then system and rewriteSystem entries) and reads the resource at the mapped URI. A URI
    /// that no catalog maps gives null, so the next resolver is asked. The catalogs are set through the
    /// resolver's features, for example <see cref="ResolverFeature.CATALOG_FILES"/>.
    /// </summary>
    public class CatalogResourceResolver : JJ_ResourceResolver, ConfigurableResourceResolver
    {
        private readonly Resolver resolver;

        public CatalogResourceResolver() : this(new Resolver())
        {
        }

        public CatalogResourceResolver(Resolver resolver)
        {
            this.resolver = resolver;
        }

        /// <summary>The catalog resolver doing the lookups.</summary>
        public Resolver GetEntityResolver() => resolver;

        public object getFeature(ResolverFeature feature) => resolver.GetFeature(feature);

        public void setFeature(ResolverFeature feature, object value)
        {
            resolver.SetFeature(feature, value);
        }

        /// <summary>The resource at the URI the catalogs map the request to, or null if they do not map it.</summary>
        /// <exception cref="XPathException">with no error code (the caller adds the one its function defines), if the mapped resource cannot be read</exception>
        public Source resolve(JJ_ResourceRequest request)
        {
            if (request.uri == null)
            {
                return null;
            }
            string mapped = resolver.ResolveUri(request.uri, request.baseUri)
                            ?? resolver.ResolveEntity(null, request.uri, request.baseUri);
            if (mapped == null && request.relativeUri != null && request.relativeUri != request.uri)
            {
                mapped = resolver.ResolveUri(request.relativeUri, request.baseUri)
                         ?? resolver.ResolveEntity(null, request.relativeUri, request.baseUri);
            }
            if (mapped == null)
            {
                return null;
            }
            try
            {
                return new StreamSource(new URL(mapped).openStream(), mapped);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is UriFormatException)
            {
                throw new XPathException("Cannot read " + mapped + " (catalog entry for " + request.uri + "): " + e.Message);
            }
        }
    }
}
