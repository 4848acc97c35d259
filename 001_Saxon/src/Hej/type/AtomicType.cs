namespace Saxon.Hej.type
{
    using Saxon.Hej.str;
    using Saxon.Hej.value;

    using Saxon.Hej.om;

    /// <summary>An atomic type, built-in or user-defined.</summary>
    public interface AtomicType : SimpleType, PlainType
    {
        new bool isAtomicType();

        new string getBasicAlphaCode();

        StructuredQName getTypeName();

        /// <summary>True if the values of the type are ordered (can be compared with &lt;); if optimistic, true also when some subtype may be.</summary>
        bool isOrdered(bool optimistic);

        /// <summary>True if the type is primitive in the XPath sense (including xs:integer and xs:untypedAtomic).</summary>
        bool isPrimitiveType();

        /// <summary>True if the type is abstract, so that no value has it as its type label (e.g. xs:anyAtomicType).</summary>
        bool isAbstract();

        /// <summary>True if the type is a built-in type.</summary>
        new bool isBuiltInType();

        /// <summary>The converter from strings to values of this type.</summary>
        StringConverter getStringConverter(ConversionRules rules);

        /// <summary>Check a value of the primitive type (and its lexical form, if known) against this type's constraints; null if valid.</summary>
        ValidationFailure validate(AtomicValue primValue, UnicodeString lexicalValue, ConversionRules rules);
    }
}
