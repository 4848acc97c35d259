namespace Saxon.Hej.type
{
    using Saxon.Hej.om;
    using AtomicSequence = Saxon.Hej.om.AtomicSequence;
    using Saxon.Hej.str;
    using Saxon.Hej.value;

    /// <summary>The type xs:anySimpleType: the base of all simple types; any string is valid and its typed value is xs:untypedAtomic.</summary>
    public sealed class AnySimpleType : SimpleType
    {
        public static readonly AnySimpleType INSTANCE = new AnySimpleType();

        private AnySimpleType() { }

        public static AnySimpleType getInstance() => INSTANCE;

        public string getName() => "anySimpleType";

        public NamespaceUri getTargetNamespace() => NamespaceUri.SCHEMA;

        public int getFingerprint() => StandardNames.XS_ANY_SIMPLE_TYPE;

        public StructuredQName getStructuredQName() => StandardNames.getStructuredQName(StandardNames.XS_ANY_SIMPLE_TYPE);

        public string getEQName() => getStructuredQName().getEQName();

        public bool isAnonymousType() => false;

        public string getDisplayName() => "xs:anySimpleType";

        public string getDescription() => getDisplayName();

        public bool isComplexType() => false;

        public bool isSimpleType() => true;

        public bool isAtomicType() => false;

        public bool isListType() => false;

        public bool isUnionType() => false;

        public bool isBuiltInType() => true;

        public bool isIdType() => false;

        public bool isIdRefType() => false;

        public bool isNamespaceSensitive() => false;

        public int getBlock() => 0;

        /// <summary>
        /// The base is xs:anyType, while the built-in base type is this type itself.
        /// </summary>
        public SchemaType getBaseType() => AnyType.INSTANCE;

        public SchemaType getBuiltInBaseType() => this;

        public int getDerivationMethod() => SchemaType.DERIVATION_RESTRICTION;

        public bool allowsDerivation(int derivation) => true;

        public int getFinalProhibitions() => 0;

        /// <summary>
        /// Only the single instance exists, so reference identity decides sameness.
        /// </summary>
        public bool isSameType(SchemaType other) => other == this;

        public bool isZeroLength() => false;

        /// <summary>
        /// Derivation checks go through the rule shared by the built-in types.
        /// </summary>
        public void checkTypeDerivationIsOK(SchemaType type, int block) => BuiltInType.checkDerivation(this, type, block);

        public string getBasicAlphaCode() => "";

        public int getWhitespaceAction() => Whitespace.PRESERVE;

        public int getRedefinitionLevel() => 0;

        public SchemaValidationStatus getValidationStatus() => SchemaValidationStatus.VALIDATED;

        /// <summary>
        /// Any string is accepted as it stands. The typed value is an xs:untypedAtomic of the
        /// unchanged text, since whitespace is preserved.
        /// </summary>
        public AtomicSequence getTypedValue(UnicodeString value, NamespaceResolver resolver, ConversionRules rules) => new UntypedAtomicValue(value);

        /// <summary>
        /// Null means valid; no content is ever rejected.
        /// </summary>
        public ValidationFailure validateContent(UnicodeString value, NamespaceResolver nsResolver, ConversionRules rules) => null;

        /// <summary>
        /// Atomizing a node likewise gives its string value as xs:untypedAtomic.
        /// </summary>
        public AtomicSequence atomize(NodeInfo node) => new UntypedAtomicValue(node.getUnicodeStringValue());

        public override string ToString() => getDisplayName();
    }
}
