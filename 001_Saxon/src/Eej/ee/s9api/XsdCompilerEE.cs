using Saxon.Eej.config;
using Saxon.Eej.ee.config;
using Saxon.Eej.ee.schema;
using Saxon.Hej;
using Saxon.Hej.lib;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Ejavax.xml.transform;
using Saxon.Ejavax.xml.transform.stream;

using File = Saxon.Ejava.io.File;
using Arrays = Saxon.Ejava.util.Arrays;
using SaxonApiException = Saxon.Api.SaxonApiException;

namespace Saxon.Eej.ee.s9api {

	/// <summary>
	/// XsdCompiler is used to compile a schema, or to load a precompiled schema (including the predefined
	/// schema of built-in definitions). An XsdCompiler is always created by
	/// calling the {@link Processor#newXsdCompiler()} method. The Processor in turn
	/// is created using the factory method {@link Processor#Processor}. For changes to
	/// schema validation, use <c>Configuration</c> instead.
	/// </summary>
	internal class XsdCompilerEE : XsdCompiler {

		private readonly Processor processor;
		private ErrorReporter errorReporter;
		private int xsdVersion;
		private SchemaURIResolver resolver;

		/// <summary>
        /// Construct XsdCompiler
        /// </summary>
        /// <param name="processor"></param>
		public XsdCompilerEE(Processor processor) {
			this.processor = processor;
			// Standard reporters are set to leave out error codes in schema compilation messages.
			errorReporter = processor.getUnderlyingConfiguration().makeErrorReporter();
			if (errorReporter is StandardErrorReporter)
			{
				((StandardErrorReporter)errorReporter).setOutputErrorCodes(false);
			}
			xsdVersion = processor.getUnderlyingConfiguration().getXsdVersion();
			resolver = new StandardSchemaResolver((EnterpriseConfiguration)processor.getUnderlyingConfiguration());
		}

		internal override Processor getProcessor() {
			return this.processor;
		}

		/// <summary>
		/// Set the version of the XSD specification that is to be used when compiling schemas.
		/// The default is "1.0". Schema documents with the <c>vc:minVersion</c> attribute
		/// can override this setting to the minimum version that is compatible with
		/// the features used in the schema document.
		/// </summary>
		/// <param name="version">the XSD version to be used when compiling a schema. Recognized values are
		///                "1.0" and "1.1".</param>
		/// <exception cref="IllegalArgumentException"> if the value of the argument is unrecognized.</exception>

		public override void setXsdVersion(string version) {
			// Only the exact strings "1.0" and "1.1" are accepted. Anything else throws
			// IllegalArgumentException.
			if (version.Equals("1.0") || version.Equals("1.1")) {
				xsdVersion = version.Equals("1.0") ? Configuration.XSD10 : Configuration.XSD11;
			} else {
				throw new Saxon.Ejava.lang.IllegalArgumentException("XsdVersion");
			}
		}

		public override string getXsdVersion() {
			// Any stored value other than XSD10 is reported as "1.1".
			return xsdVersion==Configuration.XSD10 ? "1.0"
					: "1.1";
		}

		public override void setErrorReporter(ErrorReporter reporter) {
			errorReporter = reporter;
		}

		public override ErrorReporter getErrorReporter() {
			return errorReporter;
		}

		/// <summary>
		/// Set the URI Resolver to be used while compiling a schema
		/// </summary>
		/// <param name="resolver">the SchemaURIResolver</param>

		public override void setSchemaURIResolver(SchemaURIResolver resolver) {
			this.resolver = resolver;
		}

		/// <summary>
		/// Get the URI Resolver being used while compiling a schema
		/// </summary>
		/// <returns>the SchemaURIResolver</returns>
		public override SchemaURIResolver getSchemaURIResolver() {
			return resolver;
		}


		/// <summary>
		/// Compile a schema held in a supplied <c>Source</c>.
		/// </summary>
		/// <param name="sources"> The sources to be compiled.</param>
		/// <returns> the newly compiled schema.</returns>
		/// <exception cref="SaxonApiException"> If any compilation error occurs</exception>

		internal override XsdSchema compile(params Source[] sources) {

			try {
				EnterpriseConfiguration config = (EnterpriseConfiguration)processor.getUnderlyingConfiguration();
				SchemaCompiler schemaCompiler = new SchemaCompiler(config);
				schemaCompiler.setLanguageVersion(xsdVersion);
				schemaCompiler.setErrorReporter(errorReporter);
				schemaCompiler.setSchemaURIResolver(resolver);
				PreparedSchema preparedSchema;
				// When no sources are given, the result is a schema that holds only the built-in
				// components.
				if (sources.Length == 0) {
					preparedSchema = new PreparedSchema(config);
				} else {
					preparedSchema = schemaCompiler.loadSources(Arrays.asList(sources));
				}

				return new XsdSchemaImpl(processor, preparedSchema);

			} catch (XPathException e) {
				throw new SaxonApiException(e);
			}
		}

		/// <summary>
		/// Compile one or more schema files. Like compile(StreamSource,StreamSource),
		/// but documents are supplied as files, which are assumed to be UTF-8 encoded.
		/// </summary>
		/// <param name="files"> The files containing the schema to be compiled
		/// </param>
		/// <returns> the schema object</returns>
		/// <exception cref="SaxonApiException"> if any error is detected in the supplied source</exception>

		internal override XsdSchema compile(params File[] files) {
			StreamSource[] sources = new StreamSource[files.Length];
			for (int i = 0; i < files.Length; i++) {
				sources[i] = new StreamSource(files[i]);
			}
			// Each file becomes a StreamSource, and the call then goes to the Source overload.
			return compile(sources    );
		}

		/// <summary>
		/// Combine several schemas together to form a new schema, which can then be used for validation.
		/// The schemas must have distinct target namespaces (which might possibly be
		/// null)
		/// </summary>
		/// <param name="schemas">The schemas to be combined</param>
		/// <returns>the combined schema</returns>
		/// <exception cref="SaxonApiException">if the schema components do not correspond and consistent.</exception>

		internal override XsdSchema combine(params XsdSchema[] schemas) {
			// An empty argument list gives the built-in-only schema, not an error.
			if (schemas.Length == 0) {
				return emptySchema();
			}
			EnterpriseConfiguration config = (EnterpriseConfiguration)processor.getUnderlyingConfiguration();
            SchemaCompiler schemaCompiler = new SchemaCompiler(config);
            
            // Every input schema is copied into one new empty schema. The combination is then
            // validated as a whole and its automata are built and checked before use.
            PreparedSchema combination = (PreparedSchema) config.emptySchema();
			try {
				foreach (XsdSchema s in schemas) {
					((PreparedSchema)s.getUnderlyingSchema()).copyTo(combination, schemaCompiler);
				}
				// Copying alone does not make the combination valid, for example when definitions
				// conflict, so the full check runs before any automata are built.
				if (!combination.validate(schemaCompiler)) {
					throw new SchemaException("The combined schema is invalid");
				}
				schemaCompiler.makeAllAutomata();
				schemaCompiler.checkAllAutomata();

			} catch (SchemaException e) {
				throw new SaxonApiException(e);
			}
			return new XsdSchemaImpl(processor, combination);
		}

		/// <summary>
		/// Supply an empty schema.
		/// </summary>
		/// <returns>an empty schema. (In practice, this returns a copy of the schema
		/// containing the built-in schema components only.)</returns>

		internal override XsdSchema emptySchema() {
			return new XsdSchemaImpl(processor, new PreparedSchema((EnterpriseConfiguration)processor.getUnderlyingConfiguration()));
		}


		/// <summary>
		/// Import a schema that has previously been exported, and add it to the set of schema components already
		/// loaded into this compiler.
		/// </summary>
		/// <param name="source"> the Source of the document to be read. No options can currently be specified
		///               on the SAXSource, the XMLReader that is set as an option must be the AElfred reader.</param>
		/// <returns>the schema</returns>
		/// <exception cref="SaxonApiException">if the supplied schema is invalid</exception>

		internal override XsdSchema importComponents(Source source) {
			try {
				SchemaModelLoader loader = new SchemaModelLoader(processor.getUnderlyingConfiguration());
				PreparedSchema preparedSchema = loader.load(source);
				return new XsdSchemaImpl(processor, preparedSchema);
			} catch (XPathException e) {
				throw new SaxonApiException(e);
			}
		}

		internal override XsdSchema wrapInternalSchema(Schema internalSchema) {
			// Only PreparedSchema instances can be wrapped. Any other Schema implementation throws
			// IllegalArgumentException.
			if (!(internalSchema is PreparedSchema)) {
				throw new Saxon.Ejava.lang.IllegalArgumentException("The internalSchema must be an instance of PreparedSchema");
			}
			return new XsdSchemaImpl(processor, (PreparedSchema) internalSchema);
		}
	}



}
