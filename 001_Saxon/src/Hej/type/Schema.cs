namespace Saxon.Hej.type
{
    using Saxon.Hej.@event;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;

    /// <summary>
    /// A compiled schema: the type and declaration components that schema-aware processing uses.
    /// The base edition compiles no schemas (schema processing is licensed); the editions that do
    /// implement this type.
    /// </summary>
    public interface Schema
    {
        IElementDecl getElementDecl(int fingerprint);

        IElementDecl getElementDecl(StructuredQName name);

        IAttributeDecl getAttributeDecl(int fingerprint);

        IAttributeDecl getAttributeDecl(StructuredQName name);

        /// <summary>The named type (built-in or in this schema), or null.</summary>
        SchemaType getSchemaType(StructuredQName name);

        bool includesTargetNamespace(NamespaceUri target);

        /// <summary>schema-element(N) for the global element declaration with this fingerprint; a SchemaException if there is none.</summary>
        gnode.GNodeType makeSchemaElementTest(int fingerprint);

        /// <summary>schema-attribute(N) for the global attribute declaration with this fingerprint; a SchemaException if there is none.</summary>
        gnode.GNodeType makeSchemaAttributeTest(int fingerprint);

        /// <summary>
        /// The type of a parentless attribute validated by its global declaration (validation STRICT or LAX):
        /// xs:untypedAtomic if lax finds none. A ValidationException if the value is invalid, or if strict finds none.
        /// </summary>
        SimpleType validateAttribute(StructuredQName name, str.UnicodeString value, int validation);

        /// <summary>A receiver that validates a document sent to it (as the options say) and passes it on to the given receiver.</summary>
        Receiver getDocumentValidator(Receiver receiver, string systemId, ParseOptions validationOptions, Location initiatingLocation);

        /// <summary>A receiver that validates an element subtree sent to it and passes it on to the given receiver.</summary>
        Receiver getElementValidator(Receiver receiver, ParseOptions options, Location location);
    }
}
