namespace Saxon.Hej.type
{
    using Saxon.Hej.om;
    using AtomicSequence = Saxon.Hej.om.AtomicSequence;
    using Saxon.Hej.value;

    /// <summary>The type xs:anyType: the root of the type hierarchy, allowing any attributes and any mixed content.</summary>
    public sealed class AnyType : ComplexType
    {
        public static readonly AnyType INSTANCE = new AnyType();

        private AnyType() { }

        public static AnyType getInstance() => INSTANCE;

        public string getName() => "anyType";

        public NamespaceUri getTargetNamespace() => NamespaceUri.SCHEMA;

        public int getFingerprint() => StandardNames.XS_ANY_TYPE;

        public StructuredQName getStructuredQName() => StandardNames.getStructuredQName(StandardNames.XS_ANY_TYPE);

        public string getEQName() => getStructuredQName().getEQName();

        public bool isAnonymousType() => false;

        public string getDisplayName() => "xs:anyType";

        public string getDescription() => getDisplayName();

        public bool isComplexType() => true;

        public bool isSimpleType() => false;

        public bool isAtomicType() => false;

        public bool isIdType() => false;

        public bool isIdRefType() => false;

        public bool isAbstract() => false;

        public bool isComplexContent() => true;

        public bool isSimpleContent() => false;

        public bool isAllContent() => false;

        public SimpleType getSimpleContentType() => null;

        public bool isRestricted() => false;

        public bool isEmptyContent() => false;

        public bool isMixedContent() => true;

        public bool isEmptiable() => true;

        public bool hasAssertions() => false;

        public int getBlock() => 0;

        public SchemaType getBaseType() => null;

        public int getDerivationMethod() => SchemaType.DERIVATION_RESTRICTION;

        public bool allowsDerivation(int derivation) => true;

        public int getFinalProhibitions() => 0;

        public bool isSameType(SchemaType other) => other == this;

        public void checkTypeDerivationIsOK(SchemaType type, int block) => BuiltInType.checkDerivation(this, type, block);

        public string getBasicAlphaCode() => "";

        public int getRedefinitionLevel() => 0;

        public SchemaValidationStatus getValidationStatus() => SchemaValidationStatus.VALIDATED;

        /// <summary>The typed value of an element of this type is its string value as xs:untypedAtomic.</summary>
        public AtomicSequence atomize(NodeInfo node) => new UntypedAtomicValue(node.getUnicodeStringValue());

        public ComplexVariety getVariety() => ComplexVariety.MIXED;

        public OpenContentVariety getOpenContentMode() => OpenContentVariety.ABSENT;

        // Any element and attribute is allowed, any number of times; children get this same type.
        public SchemaType getElementParticleType(int elementName, Schema schema, bool considerExtensions) => this;

        public int getElementParticleCardinality(int elementName, Schema schema, bool considerExtensions) => expr.StaticProperty.ALLOWS_ZERO_OR_MORE;

        public SimpleType getAttributeUseType(StructuredQName attributeName, Schema schema) => AnySimpleType.INSTANCE;

        public int getAttributeUseCardinality(StructuredQName attributeName, Schema schema) => expr.StaticProperty.ALLOWS_ZERO_OR_ONE;

        public bool allowsAttributes(Schema schema) => true;

        public void gatherAllPermittedChildren(Schema schema, z.IntHashSet children, bool ignoreWildcards)
        {
            if (!ignoreWildcards) children.add(-1);
        }

        public void gatherAllPermittedDescendants(Schema schema, z.IntHashSet descendants) => descendants.add(-1);

        public SchemaType getDescendantElementType(Schema schema, int fingerprint) => this;

        public int getDescendantElementCardinality(Schema schema, int elementFingerprint) => expr.StaticProperty.ALLOWS_ZERO_OR_MORE;

        public bool containsElementWildcard(Schema schema) => true;

        public override string ToString() => getDisplayName();
    }
}
