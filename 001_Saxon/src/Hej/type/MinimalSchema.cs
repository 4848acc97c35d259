namespace Saxon.Hej.type
{
    using Saxon.Hej.@event;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.str;

    /// <summary>
    /// The schema holding only the built-in types: no element or attribute declarations. Validation against it
    /// is done by the configuration (which in a schema-aware edition puts its own empty schema in its place).
    /// </summary>
    public class MinimalSchema : Schema
    {
        public IElementDecl getElementDecl(int fingerprint) => null;

        public IElementDecl getElementDecl(StructuredQName name) => null;

        public IAttributeDecl getAttributeDecl(int fingerprint) => null;

        public IAttributeDecl getAttributeDecl(StructuredQName name) => null;

        public SchemaType getSchemaType(StructuredQName name) =>
            name.hasURI(NamespaceUri.SCHEMA) ? BuiltInType.getSchemaTypeByLocalName(name.getLocalPart()) : null;

        public bool includesTargetNamespace(NamespaceUri target) => target.Equals(NamespaceUri.SCHEMA);

        public gnode.GNodeType makeSchemaElementTest(int fingerprint) => throw new SchemaException("No element declaration found for the required element name");

        public gnode.GNodeType makeSchemaAttributeTest(int fingerprint) => throw new SchemaException("No attribute declaration found for the required attribute name");

        /// <summary>There is no attribute declaration: strict validation fails, lax validation gives xs:untypedAtomic.</summary>
        public SimpleType validateAttribute(StructuredQName name, UnicodeString value, int validation)
        {
            if (validation == Validation.STRICT)
            {
                throw new ValidationException(new trans.XPathException("No global declaration of attribute " + name.getDisplayName() + " is available", "XTTE1510"));
            }
            return BuiltInAtomicType.UNTYPED_ATOMIC;
        }

        public Receiver getDocumentValidator(Receiver receiver, string systemId, ParseOptions validationOptions, Location initiatingLocation) =>
            receiver.getPipelineConfiguration().getConfiguration().addValidatorToPipeline(validationOptions, systemId, receiver);

        public Receiver getElementValidator(Receiver receiver, ParseOptions options, Location location)
        {
            Schema schema = receiver.getPipelineConfiguration().getConfiguration().emptySchema();
            return schema is MinimalSchema ? getDocumentValidator(receiver, null, options, location) : schema.getElementValidator(receiver, options, location);
        }
    }
}
