namespace Saxon.Hej.type
{
    using Saxon.Hej.om;

    /// <summary>A type defined in XML Schema, simple or complex, built-in or user-defined.</summary>
    public interface SchemaType : SchemaComponent
    {
        /// <summary>Derivation methods, as bits that can be combined in block and final sets.</summary>
        public const int DERIVATION_RESTRICTION = 1;
        public const int DERIVATION_EXTENSION = 2;
        public const int DERIVATION_UNION = 4;
        public const int DERIVATION_LIST = 8;
        /// <summary>Substitution of one element by a member of its substitution group, as blocked by block="substitution".</summary>
        public const int DERIVE_BY_SUBSTITUTION = 16;

        /// <summary>The local name of the type, or null for an anonymous type.</summary>
        string getName();

        NamespaceUri getTargetNamespace();

        int getFingerprint();

        /// <summary>The name of the type as a structured QName (for an anonymous type, a generated one).</summary>
        StructuredQName getStructuredQName();

        /// <summary>The name as an EQName, <c>Q{uri}local</c>.</summary>
        string getEQName();

        bool isAnonymousType();

        string getDisplayName();

        bool isComplexType();

        bool isSimpleType();

        bool isAtomicType();

        bool isIdType();

        bool isIdRefType();

        /// <summary>The derivation methods blocked by this type, as a bit set of derivation constants.</summary>
        int getBlock();

        /// <summary>The base type, or null for xs:anyType.</summary>
        SchemaType getBaseType();

        /// <summary>The derivation method by which this type is derived from its base type.</summary>
        int getDerivationMethod();

        /// <summary>True if this type allows derivation by the given method.</summary>
        bool allowsDerivation(int derivation);

        int getFinalProhibitions();

        bool isSameType(SchemaType other);

        string getDescription();

        /// <summary>
        /// A short code identifying the type's place in the hierarchy of item types, used to test
        /// subsumption of built-in types; empty for a type that is not an item type (a complex type).
        /// </summary>
        string getBasicAlphaCode() => "";

        /// <summary>Checks that this type can be derived from the given type when the derivations in block are disallowed; a schema error otherwise.</summary>
        void checkTypeDerivationIsOK(SchemaType type, int block);

        /// <summary>The typed value of a node annotated with this type.</summary>
        AtomicSequence atomize(NodeInfo node);
    }
}
