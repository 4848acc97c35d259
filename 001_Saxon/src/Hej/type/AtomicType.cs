namespace Saxon.Hej.type
{
    /// <summary>An atomic type, built-in or user-defined.</summary>
    public interface AtomicType : SchemaType, PlainType
    {
        new bool isAtomicType();

        /// <summary>True if the type is primitive in the XPath sense (including xs:integer and xs:untypedAtomic).</summary>
        bool isPrimitiveType();

        /// <summary>True if the type is abstract, so that no value has it as its type label (e.g. xs:anyAtomicType).</summary>
        bool isAbstract();

        /// <summary>True if the type is a built-in type.</summary>
        bool isBuiltInType();
    }
}
