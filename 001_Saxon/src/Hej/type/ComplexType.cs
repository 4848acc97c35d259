namespace Saxon.Hej.type
{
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
    }
}
