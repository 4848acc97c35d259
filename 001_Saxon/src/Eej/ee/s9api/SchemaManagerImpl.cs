/*
 * Implements the schema manager on top of an enterprise configuration. It holds one compiled
 * schema, filled either by compiling source documents with a schema compiler or by importing a
 * component file. That schema is then handed to wrappers, validators and an exporter. The XSD
 * version and error reporter set on the manager are passed to each compile, while the URI resolver
 * is stored on the shared configuration. Callers load or import before asking for a validator or
 * an export, and clear() empties the slot so that load() can run again.
 */
using Saxon.Eej.config;
using Saxon.Eej.ee.schema;
using Saxon.Ejava.lang;
using Saxon.Ejava.util;
using Saxon.Ejavax.xml.transform;
using Saxon.Hej;
using Saxon.Hej.lib;
using Saxon.Hej.@event;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;
using SaxonApiException = Saxon.Api.SaxonApiException;

namespace Saxon.Eej.ee.s9api
{
	
	internal class SchemaManagerImpl : SchemaManager
	{
		
		private readonly Processor processor;
		
		/// <summary>
		/// Reporter passed to every compiler this manager creates; replacing it affects only later
		/// load and import calls.
		/// </summary>
		private ErrorReporter errorReporter;
		/// <summary>
		/// The single compiled schema: null until load or importComponents succeeds, and null again
		/// after clear.
		/// </summary>
		private PreparedSchema schema;
		
		/// <summary>
		/// Held as 10 or 11, the form the compiler's setLanguageVersion takes, rather than as the
		/// string the public methods use.
		/// </summary>
		private int xsdVersion;


        public SchemaManagerImpl(Processor processor)
		{
			this.processor = processor;
			// Starts from the configuration's default reporter, and turns off error codes in its
			// output when it is the standard one.
			errorReporter = processor.getUnderlyingConfiguration().makeErrorReporter();
			if (errorReporter is StandardErrorReporter)
			{
				((StandardErrorReporter)errorReporter).setOutputErrorCodes(false);
			}
			// The initial version comes from the configuration, so it matches that default until
			// setXsdVersion is called.
			xsdVersion = processor.getUnderlyingConfiguration().getXsdVersion();
		}


        public override void setXsdVersion(string version) {
            // Only the exact strings "1.0" and "1.1" are accepted; "1" or " 1.1" throw, and a null
            // version fails at the Equals call.
            if (version.Equals("1.0") || version.Equals("1.1")) {
                xsdVersion = version.Equals("1.0") ? 10 : 11;
            } else {
                throw new IllegalArgumentException("XsdVersion");
            }
		}

        public override string getXsdVersion() {
            // Any stored value other than 10 reads back as "1.1".
            return xsdVersion == 10 ? "1.0" : "1.1";
        }


        public override void setErrorReporter(ErrorReporter reporter) {
            this.errorReporter = reporter;
        }


        public override ErrorReporter getErrorReporter() => errorReporter;


        /// <summary>
        /// The resolver is set on the configuration, not on this manager, so every user of the same
        /// configuration sees it; the cast requires an enterprise configuration.
        /// </summary>
        public override void setSchemaURIResolver(SchemaURIResolver resolver) {
            ((EnterpriseConfiguration)processor.getUnderlyingConfiguration()).setSchemaURIResolver(resolver);
        }


        public override SchemaURIResolver getSchemaURIResolver() {
            return ((EnterpriseConfiguration)processor.getUnderlyingConfiguration()).getSchemaURIResolver();
        }


        public override XsdSchema load(params Source[] sources) {
            // Locking on the manager keeps two concurrent loads from both passing the
            // already-loaded check.
            lock (this) {
                if (this.schema != null) {
                    throw new SaxonApiException("The load() method has already been called.");
                }
                try {
                    // A fresh compiler per call picks up the current version and reporter.
                    var loader = new SchemaCompiler((EnterpriseConfiguration)processor.getUnderlyingConfiguration());
                    loader.setLanguageVersion(xsdVersion);
                    loader.setErrorReporter(errorReporter);
                    var newSchema = loader.loadSources(Arrays.asList(sources));
                    if (this.schema != null) {
                        this.schema.copyTo(newSchema, loader);
                    }
                    this.schema = newSchema;
                    hasLoadedSchema = true;
                    return new XsdSchemaImpl(processor, this.schema);
                } catch (XPathException ex) {
                    // Compile errors surface as SaxonApiException, and the stored schema is not
                    // replaced when the compile throws.
                    throw new SaxonApiException(ex);
                }
            }
        }


        public override void importComponents(Source source) {
            lock (this) {
                XsdCompilerEE loader = new XsdCompilerEE(processor);
                loader.setErrorReporter(errorReporter);
                // Unlike load, importing does not check for an existing schema and replaces it
                // outright.
                XsdSchema importedSchema = loader.importComponents(source);
                this.schema = (PreparedSchema)importedSchema.getUnderlyingSchema();
                hasLoadedSchema = true;
            }
        }


        /// <summary>
        /// Dropping the schema allows load again and makes newSchemaValidator throw until something
        /// is loaded.
        /// </summary>
        public override void clear() => schema = null;


        /// <summary>
        /// There is no null check here, so the wrapper is built around whatever is stored,
        /// including null.
        /// </summary>
        public override XsdSchema getXsdSchema() => new XsdSchemaImpl(processor, this.schema);


        public override void exportComponents(Destination destination) {
			try {
                Configuration config = processor.getUnderlyingConfiguration();
				// Export is refused when the configuration allows unresolved component references.
				if (config.getConfigurationProperty<bool>(Feature<bool>.ALLOW_UNRESOLVED_SCHEMA_COMPONENTS)) {
					throw new SaxonApiException("Exporting to an SCM file is not possible when unresolved references to schema components have been permitted");
				}
				// The receiver is built from the configuration's pipeline and default
				// serialization properties, then filled by the schema's own export.
				Receiver receiver = destination.getReceiver(config.makePipelineConfiguration(), config.obtainDefaultSerializationProperties());
                schema.exportComponents(receiver);
			} catch (XPathException ex) {
				throw new SaxonApiException(ex);
			}
		}


        public override SchemaValidator newSchemaValidator() {
            // Guards against use before a load or import, or after clear.
            if (schema == null) {
                throw new IllegalStateException("No schema has been successfully loaded");
            }
            return new SchemaValidatorImpl(processor, new XsdSchemaImpl(processor, this.schema));
        }
    }
}
