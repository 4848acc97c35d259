// Stand-in for the XML resolver library (namespace XmlResolver), which no registry serves here:
// the entity and URI resolver that looks names up in OASIS XML catalogs.
using System;
using System.Collections.Generic;
using XmlResolver.Features;

namespace XmlResolver
{
    /// <summary>
    /// Resolves URIs and external identifiers through the XML catalogs named by its
    /// <see cref="ResolverFeature.CATALOG_FILES"/> feature. A lookup that no catalog answers gives null.
    /// </summary>
    public class Resolver
    {
        private readonly Dictionary<ResolverFeature, object> features = new Dictionary<ResolverFeature, object>();
        private CatalogManager catalogs;

        public object GetFeature(ResolverFeature feature) =>
            features.TryGetValue(feature, out object value) ? value : feature.DefaultValue;

        /// <summary>Sets a feature; the catalogs are read again on the next lookup.</summary>
        public void SetFeature(ResolverFeature feature, object value)
        {
            features[feature] = value;
            catalogs = null;
        }

        private CatalogManager Catalogs => catalogs ??= new CatalogManager(
            (IEnumerable<string>)GetFeature(ResolverFeature.CATALOG_FILES), (bool)GetFeature(ResolverFeature.PREFER_PUBLIC));

        /// <summary>
        /// The catalogs' uri / rewriteURI mapping of <paramref name="href"/>, tried as written and then
        /// made absolute against <paramref name="baseUri"/>; null when no catalog maps it.
        /// </summary>
        public string ResolveUri(string href, string baseUri)
        {
            CatalogManager manager = Catalogs;
            return Lookup(href, baseUri, manager.LookupUri);
        }

        /// <summary>
        /// The catalogs' system / rewriteSystem / public mapping of an external identifier (either part
        /// may be null), the system identifier tried as written and then made absolute against
        /// <paramref name="baseUri"/>; null when no catalog maps it.
        /// </summary>
        public string ResolveEntity(string publicId, string systemId, string baseUri)
        {
            CatalogManager manager = Catalogs;
            if (systemId == null)
            {
                return manager.LookupEntity(publicId, null);
            }
            return Lookup(systemId, baseUri, id => manager.LookupEntity(publicId, id));
        }

        /// <summary>A System.Xml resolver that consults these catalogs before resolving as usual.</summary>
        public System.Xml.XmlResolver GetXmlResolver() => new CatalogXmlResolver(this);

        private static string Lookup(string name, string baseUri, Func<string, string> lookup)
        {
            string hit = lookup(name);
            if (hit == null && baseUri != null && !Uri.TryCreate(name, UriKind.Absolute, out _) &&
                Uri.TryCreate(baseUri, UriKind.Absolute, out Uri b) && Uri.TryCreate(b, name, out Uri absolute))
            {
                hit = lookup(absolute.AbsoluteUri);
            }
            return hit;
        }
    }
}
