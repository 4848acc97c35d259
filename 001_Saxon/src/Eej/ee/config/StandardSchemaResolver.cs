//
// This version of StandardSchemaResolver knows how to find the XSD for XPath functions.
//

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Saxon.Ejavax.xml.transform;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Eej.config;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Ejava.lang;
using Saxon.Hej;
using Saxon.Hej.functions;
using Saxon.Hej.trans;
using Object=System.Object;


namespace Saxon.Eej.ee.config {
public class StandardSchemaResolver : SchemaURIResolver {
    /// <summary>
    /// Returned whenever there is nothing to load; callers get an empty array rather than null.
    /// </summary>
    private static readonly StreamSource[] EMPTY_SOURCE_ARRAY = new StreamSource[0];

    private EnterpriseConfiguration config;
    private JJ_ResourceResolver resourceResolver;

    public StandardSchemaResolver(EnterpriseConfiguration config) {
        setConfiguration(config);
    }

    public void setConfiguration(Configuration config) {
        this.config = (EnterpriseConfiguration)config;
    }

    public Configuration getConfiguration() {
        return config;
    }

    internal void setResourceResolver(JJ_ResourceResolver resolver) {
        this.resourceResolver = resolver;
    }

        public Source[] resolve(string? targetNamespace, string? baseURI, string[] locations) // throws XPathException
    {

        if (config == null) {
            throw new NullPointerException("No configuration supplied to schema URI resolver");
        }

        // If the actual XSD for the target namespace is already part of the configuration, return an empty
        // array, indicating that there is nothing to do. This will only happen having called
        // Configuration#addAllSchemaSources to load all the schemas in advance.

        if (targetNamespace != null && config.isSchemaAvailable(NamespaceUri.of(targetNamespace)) && !config.getConfigurationProperty<bool>(
                Feature<bool > .MULTIPLE_SCHEMA_IMPORTS)) {
            // Skipped when MULTIPLE_SCHEMA_IMPORTS is set, so a namespace already loaded can still
            // be imported again from a new location.
            return EMPTY_SOURCE_ARRAY;
        }

        // Handle the W3C-supplied XPath Functions schema as a special case.

        if ("http://www.w3.org/2005/xpath-functions".Equals(targetNamespace)) {
            // Any location hints are ignored here: the built-in resource always wins for this
            // namespace.
            return new Source[] {fetchResource("xpath-functions.scm", config)};
        }

        if ("http://www.w3.org/1999/xlink".Equals(targetNamespace)) {
            // in this known special case, ignore location hints.
            locations = null;
        }

        // If there are no location hints, try a catalog lookup

        if (locations == null || locations.Length == 0) {
            // use catalog lookup for the namespace
            if (targetNamespace != null) {
                // A catalog or resolver lookup by namespace alone; a failure here yields null
                // rather than an exception, so the empty-hint path below still runs.
                Source source = resolveNamespaceURI(targetNamespace, baseURI);
                if (source != null) {
                    return new Source[]{source};
                }
            }
        }

        // Reached with no hints either when the namespace is null or the namespace lookup found
        // nothing.
        if (locations == null || locations.Length == 0) {
            // no location hints: return nothing
            return EMPTY_SOURCE_ARRAY;
        }

        // We iterate over the supplied location URIs.
        try {
            // One entry per hint, in hint order; an entry may be null where a resolver found
            // nothing for that hint.
            Source?[] sources = new Source[locations.Length];
            for (int i = 0; i < locations.Length; i++) {
                sources[i] = resolveLocationHint(baseURI, locations[i]);
            }
            return sources!;
        } catch (TransformerException e) {
            // Resolver failures are rethrown as XPathException, the only exception this method
            // declares.
            throw XPathException.makeXPathException(e);
        }
    }

    // Handle a Schema import with a schemaLocation hint. The relative URI is resolved against the
    // base URI, and the request is then passed to the registered resource resolvers.

        private Source resolveLocationHint(string? baseURI, string location) // throws TransformerException
    {
                // The relative hint and the base URI are both kept on the request so resolvers can
                // see the original hint as well as the absolute URI.
                JJ_ResourceRequest request = new JJ_ResourceRequest();
        request.relativeUri = location;
        request.baseUri = baseURI;
        request.nature = JJ_ResourceRequest.XSD_NATURE;
        request.purpose = "http://www.rddl.org/purposes#validation";
        try {
            // A hint that cannot be made absolute against the base URI fails the whole resolve
            // call rather than being skipped.
            request.uri = ResolveURI.makeAbsolute(location, baseURI).ToString();
        } catch (UriFormatException ex) {
            throw new XPathException("Unable to reserve schemaLocation URI " + location, ex);
        }
        // The direct resolver is the fallback used when the configured resolvers return nothing.
        return request.resolve(config.getResourceResolver(), new Callbacks.DirectResourceResolver(config))!;
    }

    private Source? resolveNamespaceURI(string moduleURI, string? baseURI) {
        JJ_ResourceRequest request = new JJ_ResourceRequest();
        request.uri = moduleURI;
        request.baseUri = baseURI;
        request.uriIsNamespace = true;
        request.nature = JJ_ResourceRequest.XSD_NATURE;
        request.purpose = "http://www.rddl.org/purposes#validation";
        try {
            // No fallback resolver here, so an unknown namespace returns null instead of trying to
            // fetch the namespace URI itself.
            return request.resolve(config.getResourceResolver());
        } catch (TransformerException) {
            return null;
        }
    }

    /**
     * Fetch a named resource (for example, a schema document) that is part of this product.
     *
     * @param pathName The location of the resource.
     * @param config A Saxon Configuration object
     * @return a Source object representing the requested resource
     */

    public static Source fetchResource(string pathName, Configuration config) {
        // A resource missing from the library is treated as an internal error, not a user error.
        Stream stream = Saxon.Hej.Version.platform.locateResource(pathName, new List<string>());
        if (stream == null) {
            throw new AssertionError("Failed to load " + pathName + " from the Saxon library");
        }
        if (config.isTiming()) {
            config.getLogger().info("Loading internal schema: " + pathName);
        }
        // The stream is handed to the caller, who reads and closes it; no system ID is set.
        return new StreamSource(stream);
    }
}
}
