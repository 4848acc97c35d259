namespace Saxon.Callbacks
{
    using System;
    using System.IO;
    using System.Xml;
    using Saxon.Ejavax.xml.transform;
    using Saxon.Ejavax.xml.transform.stream;
    using Saxon.Hej.lib;

    /// <summary>
    /// A System.Xml resolver (used by XmlReader for DTDs and external entities) that asks a resource
    /// resolver for each entity first, and reads the entity itself when that resolver gives nothing.
    /// </summary>
    public class XmlResolverWrappingResourceResolver : XmlUrlResolver
    {
        private readonly JJ_ResourceResolver resourceResolver;

        public XmlResolverWrappingResourceResolver(JJ_ResourceResolver resourceResolver)
        {
            this.resourceResolver = resourceResolver;
        }

        public override Uri ResolveUri(Uri baseUri, string relativeUri)
        {
            // A public identifier offered first resolves to nothing, so the reader goes on to the system identifier.
            if (relativeUri.StartsWith("-//", StringComparison.Ordinal) || relativeUri.StartsWith("+//", StringComparison.Ordinal))
            {
                return null;
            }
            return base.ResolveUri(baseUri, relativeUri);
        }

        public override object GetEntity(Uri absoluteUri, string role, Type ofObjectToReturn)
        {
            Source source = resourceResolver?.resolve(new JJ_ResourceRequest { uri = absoluteUri.AbsoluteUri });
            if (source is StreamSource ss)
            {
                if (ss.getInputStream() != null && (ofObjectToReturn == null || ofObjectToReturn.IsAssignableFrom(typeof(Stream))))
                {
                    return ss.getInputStream();
                }
                if (ss.getReader() != null && ofObjectToReturn == typeof(TextReader))
                {
                    return ss.getReader();
                }
                if (ss.getInputStream() == null && ss.getReader() == null && ss.getSystemId() != null)
                {
                    return base.GetEntity(new Uri(absoluteUri, ss.getSystemId()), role, ofObjectToReturn);
                }
            }
            return base.GetEntity(absoluteUri, role, ofObjectToReturn);
        }
    }
}
