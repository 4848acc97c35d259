namespace Saxon.Hej.lib
{
    using System;
    using Saxon.Callbacks;
    using Saxon.Ejavax.xml.transform;
    using Saxon.Ejavax.xml.transform.stream;
    using Saxon.Hej.trans;

    /// <summary>
    /// The default module resolver: each location hint, made absolute against the base URI, is given to
    /// the configuration's resource resolver and then read directly.
    /// </summary>
    public class StandardModuleURIResolver : ModuleURIResolver
    {
        private readonly Configuration config;

        public StandardModuleURIResolver(Configuration config)
        {
            this.config = config;
        }

        /// <exception cref="XPathException">XQST0059, if there are no location hints or a module cannot be read</exception>
        public StreamSource[] resolve(string moduleURI, string baseURI, string[] locations)
        {
            if (locations.Length == 0)
            {
                throw new XPathException("Cannot locate module for namespace " + moduleURI + ": no location hint is given", "XQST0059");
            }
            StreamSource[] sources = new StreamSource[locations.Length];
            for (int i = 0; i < locations.Length; i++)
            {
                JJ_ResourceRequest request = new JJ_ResourceRequest { uri = locations[i], relativeUri = locations[i], baseUri = baseURI };
                Uri absolute = DirectResourceResolver.makeAbsolute(locations[i], baseURI);
                if (absolute != null)
                {
                    request.uri = absolute.AbsoluteUri;
                }
                Source s;
                try
                {
                    s = request.resolve(config.getResourceResolver(), new DirectResourceResolver(config));
                }
                catch (XPathException e)
                {
                    throw new XPathException("Cannot read module " + locations[i] + " for namespace " + moduleURI + ": " + e.Message, "XQST0059");
                }
                sources[i] = s as StreamSource ?? throw new XPathException("Cannot locate module " + locations[i] + " for namespace " + moduleURI, "XQST0059");
            }
            return sources;
        }
    }
}
