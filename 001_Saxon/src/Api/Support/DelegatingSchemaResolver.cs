using System;
using Saxon.Api;
using Saxon.Callbacks;
using Saxon.Hej;
using Saxon.Hej.lib;
using JavaUri = System.Uri;


namespace Saxon.Api.Support
{
    /// <summary>
    /// A SchemaURIResolver wrapping the supplied Configuration's ResourceResolver
    /// </summary>
    internal class DelegatingSchemaResolver : SchemaURIResolver
    {
        private readonly SchemaResolver resolver;
        /// <summary>
        /// Not readonly, because setConfiguration replaces it, and every resolve call after that
        /// uses the new configuration's resolvers.
        /// </summary>
        private Configuration config;

        public DelegatingSchemaResolver(SchemaResolver resolver, Configuration config)
        {
            this.resolver = resolver;
            this.config = config;
        }

        public void setConfiguration(Configuration config) {
            this.config = config;
        }

        /**
         * Resolve a URI reference to a schema, to return one or more Sources. It is recommended that the
         * implementation should always return a new Source object on each call, to avoid interference between
         * different invocations.
         *
         * @param targetNamespace The namespace of the schema being imported (which might be a chameleon
         *                        schema), or null, if no targetNamespace was declared for a schema being imported.
         * @param baseURI         The baseURI of the schema_document element in which the
         *                        URI appeared. Will be null if this information is
         *                        unknown.
         * @param locations   The relative or absolute URI of the schema document
         *                        being imported. Will be null if the enclosing element
         *                        is xsl:import-schema and the schemaLocation attribute was omitted.
         * @return an array of Source objects, or null if no schema document with this URI can be resolved.
         */

        public Ejavax.xml.transform.Source[] resolve(string targetNamespace, string baseURI, string[] locations) {
            // The supplied resolver is consulted first and sees only the first location; any
            // further locations are never passed to it. An empty array gives it null.
            IResource? resource = resolver(targetNamespace, baseURI == null ? null : new JavaUri(baseURI, UriKind.RelativeOrAbsolute), locations.Length == 0 ? null : new JavaUri(locations[0], UriKind.RelativeOrAbsolute));
            if (resource != null) {
                return new Ejavax.xml.transform.Source[]{ResourceToSource.convert(resource)};
            }
            // A single request is reused. Each later step overwrites uri, so the steps run in this
            // order: configured resolver by location, then by target namespace, then
            // DirectResourceResolver by location.
            var req = new JJ_ResourceRequest(){nature = NamespaceConstant.SCHEMA, baseUri = baseURI};
            if (locations.Length != 0) {
                req.uri = locations[0];
                var ss = config.getResourceResolver().resolve(req);
                if (ss != null) {
                    return new Ejavax.xml.transform.Source[]{ss};
                }
            }
            if (!String.IsNullOrEmpty(targetNamespace)) {
                req.uri = targetNamespace;
                Ejavax.xml.transform.Source? ss = config.getResourceResolver().resolve(req);
                if (ss != null) {
                    return new Ejavax.xml.transform.Source[]{ss};
                }
            }
            if (locations.Length != 0) {
                req.uri = locations[0];
                Ejavax.xml.transform.Source? ss = new DirectResourceResolver(config).resolve(req);
                if (ss != null) {
                    return new Ejavax.xml.transform.Source[]{ss};
                }
            }
            // Null means no step produced a source.
            return null;
        }
    }
}
