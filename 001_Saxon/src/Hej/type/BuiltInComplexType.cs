namespace Saxon.Hej.type
{
    using Saxon.Hej.om;
    using AtomicSequence = Saxon.Hej.om.AtomicSequence;
    using Saxon.Hej.value;

    /// <summary>The built-in complex types xs:anyType and xs:untyped: any attributes and any mixed content, children of the same type.</summary>
    public abstract class BuiltInComplexType : ComplexType
    {
        public abstract string getName();

        public NamespaceUri getTargetNamespace() => NamespaceUri.SCHEMA;

        public abstract int getFingerprint();

        /// <summary>
        /// The name comes from the fingerprint, so a subclass only has to supply getFingerprint.
        /// </summary>
        public StructuredQName getStructuredQName() => StandardNames.getStructuredQName(getFingerprint());

        public string getEQName() => getStructuredQName().getEQName();

        public bool isAnonymousType() => false;

        public string getDisplayName() => "xs:" + getName();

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

        public abstract bool isRestricted();

        public bool isEmptyContent() => false;

        public bool isMixedContent() => true;

        /// <summary>
        /// Mixed content with any number of children allows an element with no content at all.
        /// </summary>
        public bool isEmptiable() => true;

        public bool hasAssertions() => false;

        public int getBlock() => 0;

        public abstract SchemaType getBaseType();

        /// <summary>
        /// Because the method is restriction, checkDerivation reports a block that includes
        /// DERIVATION_RESTRICTION at this type, unless this type is itself the target.
        /// </summary>
        public int getDerivationMethod() => SchemaType.DERIVATION_RESTRICTION;

        public bool allowsDerivation(int derivation) => true;

        public int getFinalProhibitions() => 0;

        /// <summary>
        /// Identity comparison: another instance is never the same type, even if it has the same
        /// name.
        /// </summary>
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

        /// <summary>
        /// Every child element gets this same type, and any name may occur any number of times.
        /// </summary>
        public int getElementParticleCardinality(int elementName, Schema schema, bool considerExtensions) => expr.StaticProperty.ALLOWS_ZERO_OR_MORE;

        public abstract SimpleType getAttributeUseType(StructuredQName attributeName, Schema schema);

        /// <summary>
        /// Any attribute is allowed, but a given attribute name can occur at most once on an
        /// element.
        /// </summary>
        public int getAttributeUseCardinality(StructuredQName attributeName, Schema schema) => expr.StaticProperty.ALLOWS_ZERO_OR_ONE;

        public bool allowsAttributes(Schema schema) => true;

        public void gatherAllPermittedChildren(Schema schema, z.IntHashSet children, bool ignoreWildcards)
        {
            // No named children are listed. The -1 entry is added only when wildcards are
            // considered, so with ignoreWildcards the set is left unchanged.
            if (!ignoreWildcards) children.add(-1);
        }

        /// <summary>
        /// The -1 entry is always added here, since this method has no option to ignore wildcards.
        /// </summary>
        public void gatherAllPermittedDescendants(Schema schema, z.IntHashSet descendants) => descendants.add(-1);

        public SchemaType getDescendantElementType(Schema schema, int fingerprint) => this;

        public int getDescendantElementCardinality(Schema schema, int elementFingerprint) => expr.StaticProperty.ALLOWS_ZERO_OR_MORE;

        public bool containsElementWildcard(Schema schema) => true;

        public override string ToString() => getDisplayName();
    }
}
