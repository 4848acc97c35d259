using Saxon.Eej.config;
using Saxon.Eej.ee.schema;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.lib;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using SaxonApiException = Saxon.Api.SaxonApiException;

namespace Saxon.Eej.ee.s9api {
	/// <summary>An <c>XsdSchema</c> represents the schema information held in a Configuration. (Here, "a schema"
	/// means the collection of names and definitions of types used for validation,
	/// together with global elements and attributes, much of which is potentially
	/// reusable across many transformations and queries, and thus can most efficiently be
	/// shared between these transformations and queries.)</summary>

	internal class XsdSchemaImpl : XsdSchema {

		private readonly Processor processor;
		private readonly PreparedSchema schema;

		internal XsdSchemaImpl(Processor processor, PreparedSchema schema) {
			this.processor = processor;
			this.schema = schema;
		}

		/// <summary>
		/// Create a Validator that can be used for validating instance documents against this schema
		/// </summary>
		/// <returns>the newly created Validator</returns>

		public override SchemaValidator newValidator() {
			// Each call gives an independent validator with default settings, all sharing this
			// compiled schema.
			return new SchemaValidatorImpl(processor, this);
		}

		/// <summary>Create the schema formed by taking the union of this schema with another schema.</summary>
		/// <param name="other">The other schema to be combined with this one.</param>
		/// <returns>the combined schema.
		/// </returns>
		/// <exception cref="SaxonApiException">if the schemas cannot be combined.</exception>
		public override XsdSchema combine(XsdSchema other) {
			try {
				// The merge builds a new schema, and the result of the merge is wrapped in a new
				// XsdSchemaImpl.
				return new XsdSchemaImpl(processor, PreparedSchema.merge(schema, (PreparedSchema)other.getUnderlyingSchema()));
			} catch (SchemaException e) {
				throw new SaxonApiException(e);
			}
		}

		/// <summary>
		/// Get the underlying schema object.
		/// </summary>
		/// <returns>The underlying schema object that satisfies the interface described by <c>SchemaProxy</c> Can be cast to a compiled schema</returns>
		public override Schema getUnderlyingSchema() {
			return this.schema;
		}

		/// <summary>
		/// Export the schema components (in this case, a compiled XSD schema) to a Receiver.
		/// </summary>
		/// <param name="destination">the Destination to which the schema is to be written.</param>
		/// <exception cref="SaxonApiException">If unresolved references are outstanding (that is, if the configuration
		/// feature ALLOW_UNRESOLVED_SCHEMA_COMPONENTS has been set to true), since these cannot be represented in the exported
		/// schema.</exception>

		public override void exportComponents(Destination destination) {
			try {
				Configuration config = (EnterpriseConfiguration)schema.getConfiguration();
				// Unresolved references cannot be written to an SCM file, so exporting is refused
				// whenever the configuration allows them.
				if (config.getConfigurationProperty<bool>(Feature<bool>.ALLOW_UNRESOLVED_SCHEMA_COMPONENTS)) {
					throw new SaxonApiException("Exporting to an SCM file is not possible when unresolved references to " +
							"schema components have been permitted");
				}
				Receiver r = destination.getReceiver(config.makePipelineConfiguration(), config.obtainDefaultSerializationProperties());
				schema.exportComponents(r);
			} catch (XPathException e) {
				throw new SaxonApiException(e);
			}
		}


	}
}
