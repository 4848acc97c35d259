namespace Saxon.Api.Support
{
    using System;
    using Saxon.Ejavax.xml.transform;
    using Saxon.Hej;
    using Saxon.Hej.lib;

    /// <summary>An engine resource resolver that asks a user's <see cref="ResourceResolver"/> delegate; a null answer leaves the request to the configuration's resolver.</summary>
    internal class JResourceResolverWrappingCS : JJ_ResourceResolver
    {
        private readonly ResourceResolver resolver;
        private readonly Configuration config;

        public JResourceResolverWrappingCS(ResourceResolver resolver, Configuration config)
        {
            this.resolver = resolver;
            this.config = config;
        }

        public Source resolve(JJ_ResourceRequest request)
        {
            Uri uri = request.baseUri == null ? new Uri(request.uri, UriKind.RelativeOrAbsolute) : new Uri(new Uri(request.baseUri), request.uri);
            IResource resource = resolver(new ResourceRequest { Uri = uri, Nature = request.nature });
            return resource == null ? config.getResourceResolver().resolve(request) : ResourceToSource.convert(resource);
        }
    }
}
