namespace Saxon.Hej.type
{
    using System.Collections.Generic;
    using Saxon.Hej.om;
    using AtomicSequence = Saxon.Hej.om.AtomicSequence;
    using Saxon.Hej.str;
    using Saxon.Hej.value;

    /// <summary>
    /// A built-in list type: xs:NMTOKENS, xs:IDREFS and xs:ENTITIES (each requiring at least one
    /// item), and ANY_URIS, an anonymous list of xs:anyURI as used by xsi:schemaLocation.
    /// </summary>
    public sealed class BuiltInListType : ListType
    {
        /// <summary>
        /// The three named list types need at least one token. ANY_URIS has minLength 0, so an
        /// empty or all-whitespace value is valid for it.
        /// </summary>
        public static readonly BuiltInListType NMTOKENS = new BuiltInListType(StandardNames.XS_NMTOKENS, BuiltInAtomicType.NMTOKEN, 1);
        public static readonly BuiltInListType IDREFS = new BuiltInListType(StandardNames.XS_IDREFS, BuiltInAtomicType.IDREF, 1);
        public static readonly BuiltInListType ENTITIES = new BuiltInListType(StandardNames.XS_ENTITIES, BuiltInAtomicType.ENTITY, 1);
        /// <summary>
        /// A fingerprint of -1 marks the anonymous type; every name-related member below checks for
        /// it.
        /// </summary>
        public static readonly BuiltInListType ANY_URIS = new BuiltInListType(-1, BuiltInAtomicType.ANY_URI, 0);

        private readonly int fingerprint;
        private readonly BuiltInAtomicType itemType;
        private readonly int minLength;

        private BuiltInListType(int fingerprint, BuiltInAtomicType itemType, int minLength)
        {
            this.fingerprint = fingerprint;
            this.itemType = itemType;
            this.minLength = minLength;
        }

        public SimpleType getItemType() => itemType;

        public int getFingerprint() => fingerprint;

        /// <summary>
        /// For the anonymous type a new StructuredQName is built on each call.
        /// </summary>
        public StructuredQName getStructuredQName() =>
            fingerprint == -1 ? new StructuredQName("", NamespaceUri.ANONYMOUS, "anyURIs") : StandardNames.getStructuredQName(fingerprint);

        /// <summary>
        /// Null for ANY_URIS, which is why that type is not registered in BuiltInType.
        /// </summary>
        public string getName() => fingerprint == -1 ? null : getStructuredQName().getLocalPart();

        public NamespaceUri getTargetNamespace() => fingerprint == -1 ? NamespaceUri.ANONYMOUS : NamespaceUri.SCHEMA;

        public string getEQName() => getStructuredQName().getEQName();

        public bool isAnonymousType() => fingerprint == -1;

        public string getDisplayName() => fingerprint == -1 ? "list of xs:anyURI" : "xs:" + getName();

        public string getDescription() => getDisplayName();

        public bool isComplexType() => false;

        public bool isSimpleType() => true;

        public bool isAtomicType() => false;

        public bool isListType() => true;

        public bool isUnionType() => false;

        public bool isBuiltInType() => true;

        public bool isIdType() => false;

        /// <summary>
        /// Only IDREFS counts as an IDREF list; NMTOKENS and ENTITIES do not.
        /// </summary>
        public bool isIdRefType() => this == IDREFS;

        public bool isNamespaceSensitive() => false;

        public int getBlock() => 0;

        public SchemaType getBaseType() => AnySimpleType.INSTANCE;

        public SchemaType getBuiltInBaseType() => this;

        public int getDerivationMethod() => SchemaType.DERIVATION_LIST;

        public bool allowsDerivation(int derivation) => true;

        public int getFinalProhibitions() => 0;

        public bool isSameType(SchemaType other) => other == this;

        public bool isZeroLength() => false;

        public void checkTypeDerivationIsOK(SchemaType type, int block) => BuiltInType.checkDerivation(this, type, block);

        public string getBasicAlphaCode() => "";

        public int getWhitespaceAction() => Whitespace.COLLAPSE;

        public int getRedefinitionLevel() => 0;

        public SchemaValidationStatus getValidationStatus() => SchemaValidationStatus.VALIDATED;

        /// <summary>
        /// Splits on whitespace and drops empty tokens, so " a  b " gives ["a", "b"] and "" gives
        /// an empty list.
        /// </summary>
        private static List<UnicodeString> tokens(UnicodeString value)
        {
            List<UnicodeString> result = new List<UnicodeString>();
            Whitespace.Tokenizer tokenizer = new Whitespace.Tokenizer(value);
            for (AtomicValue token; (token = tokenizer.next()) != null;)
            {
                result.Add(token.getUnicodeStringValue());
            }
            return result;
        }

        public ValidationFailure validateContent(UnicodeString value, NamespaceResolver nsResolver, ConversionRules rules)
        {
            List<UnicodeString> items = tokens(value);
            // The message says "at least one" because every type with a nonzero minLength has
            // minLength 1.
            if (items.Count < minLength)
            {
                return new ValidationFailure("The value of type " + getDisplayName() + " must contain at least one item");
            }
            foreach (UnicodeString item in items)
            {
                // Checking stops at the first invalid token, and its failure is returned as is.
                ValidationFailure f = itemType.validateContent(item, nsResolver, rules);
                if (f != null)
                {
                    return f;
                }
            }
            return null;
        }

        public AtomicSequence getTypedValue(UnicodeString value, NamespaceResolver resolver, ConversionRules rules)
        {
            // The whole value is validated before any item is converted, so a bad token never
            // leaves a partly built array.
            ValidationFailure f = validateContent(value, resolver, rules);
            if (f != null)
            {
                throw f.makeException();
            }
            List<AtomicValue> values = new List<AtomicValue>();
            foreach (UnicodeString item in tokens(value))
            {
                // The cast assumes each item type yields a single atomic value for one token.
                values.Add((AtomicValue)itemType.getTypedValue(item, resolver, rules));
            }
            return new AtomicArray(values);
        }

        /// <summary>
        /// A nilled element has an empty typed value. A null resolver is enough because none of
        /// these item types is namespace-sensitive.
        /// </summary>
        public AtomicSequence atomize(NodeInfo node) => node.isNilled() ? AtomicArray.EMPTY_ATOMIC_ARRAY : getTypedValue(node.getUnicodeStringValue(), null, ConversionRules.DEFAULT);

        public override string ToString() => getDisplayName();
    }
}
