namespace Saxon.Hej.type
{
    using Saxon.Hej.om;
    using Saxon.Hej.str;

    /// <summary>A simple type: atomic, list or union; built-in or user-defined.</summary>
    public interface SimpleType : SchemaType
    {
        bool isListType();

        bool isUnionType();

        bool isBuiltInType();

        /// <summary>The nearest built-in type among this type and its ancestors.</summary>
        SchemaType getBuiltInBaseType();

        /// <summary>The typed value of a string in the lexical space of this type; throws ValidationException if invalid.</summary>
        AtomicSequence getTypedValue(UnicodeString value, NamespaceResolver resolver, ConversionRules rules);

        /// <summary>Check a string against the type; null if it is valid, else the reason it is not.</summary>
        ValidationFailure validateContent(UnicodeString value, NamespaceResolver nsResolver, ConversionRules rules);

        /// <summary>Whitespace.PRESERVE, REPLACE or COLLAPSE, as applied before validation.</summary>
        int getWhitespaceAction();

        /// <summary>True if the type's values depend on in-scope namespaces (QName, NOTATION and types derived from them).</summary>
        bool isNamespaceSensitive();

        /// <summary>True if every valid value of the type is zero-length.</summary>
        bool isZeroLength();
    }
}
