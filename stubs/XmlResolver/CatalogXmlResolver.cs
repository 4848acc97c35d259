// Stand-in for the XML resolver library (namespace XmlResolver), which no registry serves here:
// its catalog lookups offered to System.Xml readers.
using System;
using System.Xml;

namespace XmlResolver
{
    /// <summary>
    /// An <see cref="XmlUrlResolver"/> that first maps a reference through a <see cref="Resolver"/>'s
    /// catalogs (system, uri, then public entries), and otherwise resolves it against the base URI.
    /// </summary>
    internal class CatalogXmlResolver : XmlUrlResolver
    {
        private readonly Resolver resolver;

        public CatalogXmlResolver(Resolver resolver)
        {
            this.resolver = resolver;
        }

        public override Uri ResolveUri(Uri baseUri, string relativeUri)
        {
            string baseString = baseUri != null && baseUri.IsAbsoluteUri ? baseUri.AbsoluteUri : null;
            string hit = resolver.ResolveEntity(null, relativeUri, baseString)
                         ?? resolver.ResolveUri(relativeUri, baseString)
                         ?? resolver.ResolveEntity(relativeUri, null, baseString);
            if (hit != null)
            {
                return new Uri(hit);
            }
            // System.Xml offers a public identifier first; an unmapped one gives null so the reader
            // goes on to the system identifier.
            if (relativeUri.StartsWith("-//", StringComparison.Ordinal) || relativeUri.StartsWith("+//", StringComparison.Ordinal))
            {
                return null;
            }
            return base.ResolveUri(baseUri, relativeUri);
        }
    }
}
