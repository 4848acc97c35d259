/*
 * Handles an xs:import element by finding, reading or reusing the schema for another namespace and
 * storing it in importedSchema. prepareAttributes tries, in order: a document the compiler has
 * already read at the same absolute location, the built-in XML namespace schema, and the
 * schemaLocation. When no location is given, it tries a built-in XSI schema, a bundled XPath
 * functions schema or the compiler's SchemaURIResolver. Reading stops early if the document is
 * already being read or if the namespace already has components, subject to
 * MULTIPLE_SCHEMA_IMPORTS. Several lookup failures warn and store an empty SingleNamespaceSchema
 * so compilation can go on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Saxon.Eej.config;
using Saxon.Ejavax.xml.transform;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using StreamSource = Saxon.Ejavax.xml.transform.stream.StreamSource;

namespace Saxon.Eej.ee.schema.sdoc
{
    public class XSDImport : AnnotationParent
    {
        /// <summary>
        /// Remains null when the import is skipped, for example when the namespace is already being
        /// processed or no source is found at all.
        /// </summary>
        private PreparedSchema importedSchema;

        public XSDImport() {}

        protected internal override void prepareAttributes()
        {
            AttributeMap atts = attributes();
            string[] permitted = {"id", "namespace", "schemaLocation"};
            allowAttributes(atts, permitted);
            processId();

            string schemaLocation = atts.getValue(NamespaceUri.NULL, "schemaLocation");
            string nsAtt = atts.getValue(NamespaceUri.NULL, "namespace");

            if (schemaLocation == null && nsAtt == null) {
                // handled elsewhere
                return;
            }

            NamespaceUri ns;
            ns = NamespaceUri.of(nsAtt);

            XSDSchemaElement mainSchema = getXSDSchemaElement();
            EnterpriseConfiguration config = getConfiguration();
            SchemaCompiler schemaCompiler = mainSchema.getSchemaCompiler();
            string baseURI = getBaseURI();
            Source source = null;

            // Reuses a document already loaded from the same absolute URI and namespace. A
            // malformed URI is ignored here and left to SchemaReader.getSource below.
            if (schemaLocation != null) {
                try {
                    string abs = ResolveURI.makeAbsolute(schemaLocation, baseURI).ToString();
                    XSDSchemaElement existingSchema = schemaCompiler
                        .getExistingSchemaDocument(abs, ns);
                    if (existingSchema != null) {
                        this.importedSchema = existingSchema.getSchema();
                        return;
                    }
                } catch (UriFormatException) {
                }
            }

            // The XML namespace always uses the configuration's own schema; any other location
            // given for it draws a warning and is ignored.
            if (ns.Equals(NamespaceUri.XML)) {
                if (schemaLocation != null &&
                    !schemaLocation.Equals("http://www.w3.org/2001/xml.xsd") &&
                    !schemaLocation.Equals("http://www.w3.org/2001/03/xml.xsd")) {
                    warning("The supplied schemaLocation for the XML namespace is ignored; " +
                            "Saxon always uses the standard W3C version");
                }
                importedSchema = config.getSchemaForXmlNamespace();
                return;
            } else if (ns.Equals(mainSchema.getTargetNamespace())) {
                error("The namespace attribute in the xs:import element cannot be the same as" +
                      " the targetNamespace of the containing schema");
                return;
            }


            if (schemaLocation != null) {
                try {
                    source = SchemaReader.getSource(baseURI, schemaLocation, schemaCompiler, ns);
                } catch (SchemaException err) {
                    processSchemaException(schemaLocation, nsAtt, err);
                    return;
                }
            }

            if (source != null && schemaCompiler.isBeingRead(source.getSystemId())) {
                // This can happen if the document at this URI references its own targetNamespace
                return;
            }

            // Two status values stop the import early. With status 2 it returns when no source was
            // found or when MULTIPLE_SCHEMA_IMPORTS is off; with status 3 it returns unless
            // MULTIPLE_SCHEMA_IMPORTS is on. In either case a location, if one was given, draws a
            // warning.
            int status = schemaCompiler.getPreparedSchema().getNamespaceStatus(ns);
            if (status == 2) {
                if (source == null || !schemaCompiler.isBeingRead(source.getSystemId()) &&
                    !config.getBooleanProperty(Feature<bool>.MULTIPLE_SCHEMA_IMPORTS)) {
                    if (schemaLocation != null) {
                        string message = "The schema document at " + schemaLocation + " is not being read because " +
                                         "schema components for this namespace are already being processed";
                        if (!NamespaceConstant.XML.Equals(nsAtt)) {
                            message += ". To force the schema document to be read, set " +
                                       "--multipleSchemaImports:on";
                        }
                        warning(message);
                    }
                    // This schema document has been imported directly or indirectly from this prepared schema.
                    // It is definitely not wise to import it again. The XSD 1.1 spec doesn't say what to do,
                    // so we'll live dangerously (unless the user has said "multipleSchemaImports") and ignore it.
                    return;
                }
            } else if (status == 3 && !config.getBooleanProperty(Feature<bool>.MULTIPLE_SCHEMA_IMPORTS)) {
                // We already have schema components for this namespace and they are all ready for use.
                // We don't read the schema document again, unless the user has said so
                if (schemaLocation != null) {
                    string message = "The schema document at " + schemaLocation + " is not being read because " +
                                     "schema components for this namespace are already available";
                    // The hint about the option is left out for the XML namespace.
                    if (!ns.Equals(NamespaceUri.XML)) {
                        message += ". To force the schema document to be read, set --multipleSchemaImports:on";
                    }
                    warning(message);
                }
                return;
            }

            // A location that yields no source gives an empty schema for the namespace rather than
            // an error.
            if (source == null && schemaLocation != null) {
                warning("Failed to locate imported schema document: " + schemaLocation);
                this.importedSchema = new SingleNamespaceSchema(getConfiguration(), ns);
                return;
            }

            // For one or two well-known namespaces, use a built-in schema document

            if (schemaLocation == null) {
                // Reached only with a namespace attribute, since an element with neither attribute
                // has already returned. The XSI namespace gets a schema built in code.
                if (nsAtt.Equals(NamespaceConstant.SCHEMA_INSTANCE)) {
                    importedSchema = XSINamespaceSchema.buildSchema(config);
                    return;
                } else if (ns.Equals(NamespaceUri.FN)) {
                    // The functions namespace is loaded from a bundled resource only if the
                    // configuration has no schema for it; otherwise source stays null and the
                    // warning below ends the import.
                    if (!config.isSchemaAvailable(NamespaceUri.FN)) {
                        IList<string> rlog = new List<string>();
                        Stream asStream = Saxon.Hej.Version.platform.locateResource("xpath-functions.xsd", rlog);
                        if (config.isTiming()) {
                            config.getLogger().info("Loading schema from resources for: " + NamespaceConstant.FN);
                        }
                        source = new StreamSource(asStream, "http://www.w3.org/2005/xpath-functions.xsd");
                    }
                } else {

                    // Use the URI resolver to locate a schema document.

                    SchemaURIResolver resolver = schemaCompiler.getSchemaURIResolver();
                    if (resolver != null) {
                        try {
                            // The resolver receives the namespace, the base URI and no location
                            // hints. Finding none is a warning; finding more than one is an error,
                            // which leaves source null.
                            Source[] sources = resolver.resolve(nsAtt, getBaseURI(), []);
                            if (sources == null || sources.Length == 0) {
                                warning("Cannot locate a schema document for namespace " + nsAtt);
                                importedSchema = new SingleNamespaceSchema(getConfiguration(), ns);
                                return;
                            } else if (sources.Length > 1) {
                                error("SchemaURIResolver returned more than one schema document");
                            } else {
                                source = sources[0];
                            }
                        } catch (XPathException err) {
                            throw new SchemaException(err);
                        }
                    }
                }
            }

            if (source == null) {
                warning("No schema document for namespace " + (ns == null ? null : ns.ToString()) + " is available");
                return;
            }

            SchemaDocument schemaDoc = null;
            int errorCount;
            try {
                // A compiled SCM document is rejected. The document is recorded as added to the
                // prepared schema, and errors found in the imported document then make the whole
                // import fail by throwing.
                schemaDoc = SchemaReader.read(source, schemaCompiler, null);
                if (schemaDoc.isCompiledSchemaDocument()) {
                    throw new SchemaException("xs:import cannot use a pre-compiled SCM schema document");
                }
                XSDSchemaElement includedDoc = schemaDoc.getXSDSchemaElement();
                errorCount = schemaDoc.getXSDSchemaElement().getErrorCount();
                importedSchema = includedDoc.getSchema();

                schemaCompiler.getPreparedSchema().addSchemaDocument(ns, schemaLocation);
            } catch (SchemaException err) {
                processSchemaException(schemaLocation, nsAtt, err);
                return;
            }
            if (errorCount != 0) {
                throw new SchemaException("Imported schema is invalid");
            }

            // The imported document's target namespace must match the namespace attribute and must
            // differ from the importing document's own.
            NamespaceUri targetNamespace = schemaDoc.getTargetNamespace();
            if (mainSchema.getTargetNamespace().Equals(targetNamespace)) {
                error("The targetNamespace of the imported schema must not be the same as the " +
                      "targetNamespace of the importing schema");
            } else if (!ns.Equals(targetNamespace)) {
                error("The namespace attribute in xs:import differs from the targetNamespace of the imported schema");
            }
        }

        /// <summary>
        /// A not-found cause only warns, and any other failure is an error. Both leave an empty
        /// schema for the namespace attribute's namespace in importedSchema.
        /// </summary>
        private void processSchemaException(string schemaLocation, string nsAtt, SchemaException err)
        {
            Exception cause = err.getException();
            if (cause != null && XSDInclude.isFileNotFoundException(cause)) {
                warning("Imported schema document " + schemaLocation + " cannot be located: " +
                        cause.GetType().Name + " (" + cause.Message + ")");
            } else {
                error("Failed to process imported schema document: " + err.Message);
            }
            importedSchema = new SingleNamespaceSchema(getConfiguration(), getTargetNamespace());
        }

        public PreparedSchema getImportedSchema()
        {
            return importedSchema;
        }

        /// <summary>
        /// An absent namespace attribute means no namespace, giving NamespaceUri.NULL.
        /// </summary>
        public NamespaceUri getTargetNamespace()
        {
            string nsAtt = attributes().getValue(NamespaceUri.NULL, "namespace");
            if (nsAtt == null) {
                return NamespaceUri.NULL;
            } else {
                return NamespaceUri.of(nsAtt);
            }
        }
    }
}
