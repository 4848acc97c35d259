using Saxon.Ejava.io;
using Saxon.Ejava.lang;
namespace Saxon.Eej.ee.schema {
	using Configuration = Saxon.Hej.Configuration;
	using EnterpriseConfiguration = Saxon.Eej.config.EnterpriseConfiguration;
	using SourceLocator = Saxon.Ejavax.xml.transform.SourceLocator;
	using AnyURIValue = Saxon.Hej.value.AnyURIValue;
	using BooleanValue = Saxon.Hej.value.BooleanValue;
	using EmptySequence = Saxon.Hej.value.EmptySequence;
	using Int64Value = Saxon.Hej.value.Int64Value;
	using Saxon.Hej.value;
	using StringValue = Saxon.Hej.value.StringValue;
	using FunctionItem = Saxon.Hej.om.FunctionItem;
	using SimpleUnaryFunction = Saxon.Hej.functions.SimpleUnaryFunction;
	using Item = Saxon.Hej.om.Item;
	using NamespaceUri = Saxon.Hej.om.NamespaceUri;
	using Sequence = Saxon.Hej.om.Sequence;
	using StructuredQName = Saxon.Hej.om.StructuredQName;
	using BuiltInAtomicType = Saxon.Hej.type.BuiltInAtomicType;
	using SchemaComponent = Saxon.Hej.type.SchemaComponent;
	using SchemaException = Saxon.Hej.type.SchemaException;
	using SchemaValidationStatus = Saxon.Hej.type.SchemaValidationStatus;
	using SimpleType = Saxon.Hej.type.SimpleType;
	using Latin1 = Saxon.Hej.str.Latin1;
	using UnicodeString = Saxon.Hej.str.UnicodeString;
	using XPathException = Saxon.Hej.trans.XPathException;
	/// <summary>
	/// Schema component for a notation declaration: a qualified name plus optional public and
	/// system identifiers.
	/// </summary>
	public class Notation : SchemaStructure, UserSchemaComponent, SchemaComponent, SerializableSchemaComponent {
		/* @Nullable*/
		private string notationSystemId = null;
		private StructuredQName notationName;
		/* @Nullable*/
		private string notationPublicId = null;

		/**
		 * Create a Notation.
		 *
		 * @param config The Saxon configuration.
		 * @param locator Indicates the location of the construct in the schema document, used for diagnostics
		 */
		public Notation(EnterpriseConfiguration config, SourceLocator locator) {
			setConfiguration(config);
			setLocator(locator);
		}

		/**
		 * Set the notation name.
		 *
		 * @param nameCode the name of the schema component.
		 */
		public void setNotationName(StructuredQName nameCode) {
			notationName = nameCode;
		}

		public StructuredQName getNotationName() {
			return notationName;
		}

		/**
		 * Set the system identifier of the notation
		 *
		 * @param systemId the system identifier. May be null.
		 */

		public void setNotationSystemId(string systemId) {
			this.notationSystemId = systemId;
		}

		/**
		 * Set the public identifier of the notation
		 *
		 * @param publicId the public identifier. May be null.
		 */

		public void setNotationPublicId(string publicId) {
			this.notationPublicId = publicId;
		}


		/**
		 * Get the notation's externally defined system identifier
		 *
		 * @return the system identifier. May be null if a public identifier is supplied.
		 */

		/* @Nullable*/
		public string getNotationSystemId() {
			return notationSystemId;
		}

		/**
		 * Get the notation's external public identifier
		 *
		 * @return the public identifier. May be null if a system identifier is supplied.
		 */

		/* @Nullable*/
		public string getNotationPublicId() {
			return notationPublicId;
		}

		/**
		 * Get the name of the schema component
		 *
		 * @return the local name of the notation in the type library.
		 */

		public string getName() {
			// Requires the notation name to have been set; a notation with no name fails here and
			// in getTargetNamespace.
			return notationName.getLocalPart();
		}

		/**
		 * Get the target namespace of the schema component
		 *
		 * @return the namespace URI of the notation name
		 */

		public NamespaceUri getTargetNamespace() {
			return notationName.getNamespaceUri();
		}

		/**
		 * Ask whether this notation has been validated
		 *
		 * @param compiler The schema compiler
		 * @return the outcome of validation
		 */

		/*@Override*/
		public override bool validate(SchemaCompiler compiler) {
			return true;
		}

		/**
		 * Perform all steps in the construction of the schema components that are involved with
		 * validation: this includes sorting out dependencies, fixing up references, and validating
		 * that the structure is correct.
		 */

		/*@Override*/
		public override bool fixup(SchemaCompiler compiler) {
			// A notation has no references to resolve, so fixup marks it validated immediately and
			// never fails.
			setFixupStatus(SchemaValidationStatus.VALIDATED);
			return true;
		}

		/**
		 * Ask whether this notation declaration is equivalent to another declaration, as defined
		 * in the Schema specification.
		 *
		 * @param other the other notation declaration
		 * @return true if the two declarations are the same as defined by the Schema specification.
		 */

		public bool isSameDeclaration(Notation /*@NotNull*/ other) {
			// Two distinct objects count as the same declaration only when both the qualified name
			// and the source location match; equal names from different places are different
			// declarations.
			return this == other || getNotationName().Equals(other.getNotationName()) &&
					hasSameLocation(other);
		}

		/**
		 * Prepare another SchemaStructure by transferring all relevant information from this one
		 */

		public override void elaborate(SchemaCompiler compiler) {
		}

		/**
		 * Serialize the object as an element in a SEF file.
		 *
		 * @param serializer to do the actual serialization
		 */

		/*@Override*/
		public void serialize(SchemaModelSerializer /*@NotNull*/ serializer) {
			string id = serializer.getId(this, true);
			serializer.startElement("notation");
			serializer.emitAttribute("id", id);
			serializer.emitAttribute("name", getName());
			// The namespace is written only when present and non-empty, so a notation in no
			// namespace serializes with just its local name.
			if (getTargetNamespace() != null && !(getTargetNamespace().isEmpty())) {
				serializer.emitAttribute("targetNamespace", getTargetNamespace().ToString());
			}
			// Public and system identifiers are each optional; a null identifier produces no
			// attribute rather than an empty one.
			if (notationPublicId != null) {
				serializer.emitAttribute("publicId", notationPublicId);
			}
			if (notationSystemId != null) {
				serializer.emitAttribute("systemId", notationSystemId);
			}
			serializer.endElement();
		}

		// Represent the component as a function item

		private static readonly StringValue SV_NOTATION_DECLARATION =
				new StringValue(Latin1.of("Notation Declaration"));

		/*@Override*/
		public override FunctionItem getComponentAsFunction() {
			return accessorFunction((arg) => {
				string key = arg.head().getStringValue();

				Sequence result;
				switch (key) {
					case "class":
						result = SV_NOTATION_DECLARATION;
						break;
					case "implementation":
						result = new ObjectValue<Notation>(this);
						break;
					case "name":
						result = new StringValue(getName(), BuiltInAtomicType.NCNAME);
						break;
					case "target namespace":
						// A notation in no namespace yields an empty anyURI here rather than an
						// empty sequence.
						result = new AnyURIValue(getTargetNamespace().toUnicodeString());
						break;
					case "system identifier":
						// An absent identifier is reported as an empty sequence, never as an empty
						// string.
						result = getNotationSystemId() == null ?
							EmptySequence.INSTANCE : new AnyURIValue(getNotationSystemId());
						break;
					case "public identifier":
						result = getNotationPublicId() == null ?
							EmptySequence.INSTANCE : new AnyURIValue(getNotationPublicId());
						break;
					// Unrecognised keys give an empty sequence instead of raising an error, so
					// callers cannot tell an unknown key from an absent property.
					default:
						result = EmptySequence.INSTANCE;
						break;
				}
				return result;
			});
		}
	}
}
