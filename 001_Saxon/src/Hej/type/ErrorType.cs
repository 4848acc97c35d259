namespace Saxon.Hej.type
{
    using System.Collections.Generic;
    using Saxon.Hej.om;
    using AtomicSequence = Saxon.Hej.om.AtomicSequence;
    using Saxon.Hej.str;
    using Saxon.Hej.value;

    /// <summary>The type xs:error: a union with no member types, so it has no valid values and matches no item.</summary>
    public sealed class ErrorType : SimpleType, PlainType
    {
        /// <summary>
        /// The only instance, so isSameType's identity test is the right equality.
        /// </summary>
        private static readonly ErrorType INSTANCE = new ErrorType();

        private ErrorType() { }

        public static ErrorType getInstance() => INSTANCE;

        public string getName() => "error";

        public NamespaceUri getTargetNamespace() => NamespaceUri.SCHEMA;

        public int getFingerprint() => StandardNames.XS_ERROR;

        public StructuredQName getStructuredQName() => StandardNames.getStructuredQName(StandardNames.XS_ERROR);

        public string getEQName() => getStructuredQName().getEQName();

        public bool isAnonymousType() => false;

        public string getDisplayName() => "xs:error";

        public string getDescription() => getDisplayName();

        public bool isComplexType() => false;

        public bool isSimpleType() => true;

        public bool isAtomicType() => false;

        public bool isListType() => false;

        /// <summary>
        /// A union with no members; getPlainMemberTypes returns an empty list.
        /// </summary>
        public bool isUnionType() => true;

        public bool isBuiltInType() => true;

        public bool isIdType() => false;

        public bool isIdRefType() => false;

        public bool isNamespaceSensitive() => false;

        public bool isZeroLength() => false;

        public int getBlock() => 0;

        public SchemaType getBaseType() => AnySimpleType.INSTANCE;

        public SchemaType getBuiltInBaseType() => this;

        public int getDerivationMethod() => SchemaType.DERIVATION_UNION;

        public bool allowsDerivation(int derivation) => true;

        public int getFinalProhibitions() => 0;

        public bool isSameType(SchemaType other) => other == this;

        public void checkTypeDerivationIsOK(SchemaType type, int block) => BuiltInType.checkDerivation(this, type, block);

        public string getBasicAlphaCode() => "A";

        public int getWhitespaceAction() => Whitespace.COLLAPSE;

        public int getRedefinitionLevel() => 0;

        public SchemaValidationStatus getValidationStatus() => SchemaValidationStatus.VALIDATED;

        /// <summary>
        /// The genre is atomic, but the UType is VOID, so no item has this type.
        /// </summary>
        public Genre getGenre() => Genre.ATOMIC;

        public PlainType getAtomizedItemType() => this;

        public UType getUType() => UType.VOID;

        public bool isPlainType() => true;

        /// <summary>
        /// A new empty list on each call, so changes made by a caller do not persist.
        /// </summary>
        public IList<PlainType> getPlainMemberTypes() => new List<PlainType>();

        /// <summary>
        /// Always false, matching the empty UType.
        /// </summary>
        public bool matches(Item item) => false;

        public ItemType getPrimitiveItemType() => BuiltInAtomicType.ANY_ATOMIC;

        public int getPrimitiveType() => StandardNames.XS_ANY_ATOMIC_TYPE;

        public double getDefaultPriority() => 0;

        public string toExportString() => getEQName();

        /// <summary>
        /// Never returns null, so the callers below can always call makeException on the result.
        /// </summary>
        public ValidationFailure validateContent(UnicodeString value, NamespaceResolver nsResolver, ConversionRules rules) =>
            new ValidationFailure("No value is valid against type xs:error");

        /// <summary>
        /// Always throws; there is no string from which a value can be produced.
        /// </summary>
        public AtomicSequence getTypedValue(UnicodeString value, NamespaceResolver resolver, ConversionRules rules) =>
            throw validateContent(value, resolver, rules).makeException();

        /// <summary>
        /// The null resolver and rules are fine because validateContent ignores its arguments.
        /// </summary>
        public AtomicSequence atomize(NodeInfo node) => throw validateContent(node.getUnicodeStringValue(), null, null).makeException();

        public override string ToString() => getDisplayName();
    }
}
