namespace Saxon.Hej.type
{
    using Saxon.Hej.om;
    using Saxon.Hej.z;

    /// <summary>A complex type: built-in (xs:anyType, xs:untyped) or defined in a schema.</summary>
    public interface ComplexType : SchemaType
    {
        bool isAbstract();

        bool isComplexContent();

        bool isSimpleContent();

        /// <summary>True if the content model is an xs:all group.</summary>
        bool isAllContent();

        /// <summary>For a type with simple content, the type of the content; otherwise null.</summary>
        SimpleType getSimpleContentType();

        /// <summary>True if the type is derived by restriction.</summary>
        bool isRestricted();

        bool isEmptyContent();

        bool isMixedContent();

        /// <summary>True if empty content is valid against the type.</summary>
        bool isEmptiable();

        bool hasAssertions();

        ComplexVariety getVariety();

        OpenContentVariety getOpenContentMode();

        /// <summary>The type of child elements with the given name, or null if the content model allows none.</summary>
        SchemaType getElementParticleType(int elementName, Schema schema, bool considerExtensions);

        /// <summary>The cardinality (a StaticProperty value) of child elements with the given name.</summary>
        int getElementParticleCardinality(int elementName, Schema schema, bool considerExtensions);

        /// <summary>The type of the attribute with the given name, or null if the type allows no such attribute.</summary>
        SimpleType getAttributeUseType(StructuredQName attributeName, Schema schema);

        int getAttributeUseCardinality(StructuredQName attributeName, Schema schema);

        bool allowsAttributes(Schema schema);

        /// <summary>Add the names of the permitted child elements to the set; a wildcard adds -1 unless ignoreWildcards.</summary>
        void gatherAllPermittedChildren(Schema schema, IntHashSet children, bool ignoreWildcards);

        /// <summary>Add the names of the permitted descendant elements to the set; -1 stands for any name.</summary>
        void gatherAllPermittedDescendants(Schema schema, IntHashSet descendants);

        /// <summary>The type of descendant elements with the given name (-1: any), xs:anyType if they differ, null if there are none.</summary>
        SchemaType getDescendantElementType(Schema schema, int fingerprint);

        int getDescendantElementCardinality(Schema schema, int elementFingerprint);

        bool containsElementWildcard(Schema schema);
    }
}
