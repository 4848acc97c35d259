using Saxon.Hej.type.coercion;
using System;
using System.Collections.Generic;
using Saxon.Eej.ee.schema.sdoc;
using Saxon.Hej.expr.sort;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Eej.ee.schema.sdoc;
using Saxon.Eej.config;
using Saxon.Hej;
using Saxon.Ejava.lang;
using Saxon.Ejava.util;
using Saxon.Ejava;
using Saxon.Eej.ee.schema;
using Saxon.Eej;
using Saxon.Eej.trans;
using Saxon.Eej.expr;

namespace Saxon.Eej.ee.schema
{
    /// <summary>
    /// A schema union type whose members are simple types reached through type references; it is
    /// treated as a plain (atomic-genre) type only when no member, at any depth, is a list type and
    /// it is not a restriction of another union.
    /// </summary>
    public class UserUnionType : UserSimpleType, PlainType, UnionType, ChoiceType
    {


        /// <summary>
        /// Cached answer of isPlainType: -1 means not yet computed, 0 means not plain, 1 means
        /// plain.
        /// </summary>
        private int isPlainUnion  = -1;
        private IList<TypeReference> memberTypeReferences;

        public UserUnionType(EnterpriseConfiguration config)
        {
            setConfiguration(config);
            memberTypeReferences = new List<TypeReference>(3);
        }

        /**
         * Get the genre of the type.
         *
         * @return the genre to which this type belongs
         */

        public Genre getGenre()
        {
            return Genre.ATOMIC;
        }
        public override StructuredQName getStructuredQName() {
            return getTypeName();
        }

        /**
        * Set the member types of the union
        *
        * @param members a collection whose members are the type references (TypeReference) of the member types
        */

        public void setMemberTypeReferences(IList<TypeReference> members)
        {
            // The supplied list is stored as is, not copied, so later changes made through the
            // caller's reference are seen here and by addMemberTypeReference.
            memberTypeReferences = members;
        }

        /**
        * Add a member type to the (end of the) list of member types
        *
        * @param member a Type reference identifying the member separately
        */

        public void addMemberTypeReference(TypeReference member) {
            if (memberTypeReferences==null) {
                memberTypeReferences = new List<TypeReference>(5);
            }
            memberTypeReferences.Add(member);
        }

        /**
         * Get the member types of the union type. Note that the result will never be null, but if no member types
         * are explicitly specified, then it will be an empty collection.
         *
         * @return A Collection, the members being of type {@link SimpleType}
         */

        public IList<TypeReference> getMemberTypeReferences()
        {
            // A null list means no members were given here, so a union derived by restriction
            // shares the member references of its union base; the result is cached, so a later
            // change to the base list is visible here too.
            if (memberTypeReferences==null) {
                if (getBaseType() is UserUnionType)  {
                    memberTypeReferences = ((UserUnionType)getBaseType()).getMemberTypeReferences();
                } else {
                    memberTypeReferences = new List<TypeReference>();
                }
            }
            return memberTypeReferences;
        }

        /**
        * Get the alternatives (member types) making up a choice type
        *
        * @return for a choice type, the list of alternatives (as defined by the XRX specification);
        *         for any other type, undefined
        */

        public IEnumerable<ItemType> getAlternatives()
        {
            return getPlainMemberTypes();
        }

        public override bool isAtomicType() { return false; }

        /**
        * Ask whether this union type contains a member that is a list type
        *
        * @return true if one of the member types (including member types of member types) is a list type
        */

        public bool containsListType() {
            // Resolving a reference that has no target can throw MissingComponentException, which
            // is not caught here and goes to the caller.
            foreach (TypeReference memberRef in getMemberTypeReferences()) {
                SimpleType m = (SimpleType)memberRef.getTarget();
                if (m.isListType()) {
                    return true;
                }
                // Recurses into nested unions, so a list type buried at any depth makes this true;
                // a circular union definition would recurse without end, which lookForCycles
                // guards against at validation time.
                if (m.isUnionType() && ((UserUnionType)m).containsListType()) {
                    return true;
                }
            }
            return false;
        }

        /**
        * Ask whether this union is a plain union type (meaning that it does not contain list types)
        *
        * @return true if this union is a plain union type, that is, it contains no list types,
        *         whether as members of this union or as members of members (recursively)
        */

        public bool isPlainType() {
            // A result is cached only once it is certain; a member that cannot yet be resolved
            // returns false without caching, so the question is asked again later.
            if (isPlainUnion == -1) {
                // A restriction of another union is never plain, even if all its members are
                // atomic types.
                if (((SimpleType)getBaseType()).isUnionType()) {
                    isPlainUnion = 0; // unions redefined by restriction cannot be plain
                    return false;
                }
                foreach (TypeReference member in getMemberTypeReferences()) {
                    try {
                        SimpleType mem = (SimpleType)member.getTarget();
                        if (!(mem is ItemType && ((ItemType)mem).isPlainType())) {
                            isPlainUnion = 0;
                            return false;
                        }
                    } catch (MissingComponentException e) {
                        return false;
                    }
                }
                isPlainUnion = 1;
            }
            return (isPlainUnion == 1);
        }

        /**
         * Get the result type of casting to this type (that is: the static result type
         * of "casting an expression as T" in XPath terms)
         *
         * @return the result type of casting
         */

        public SequenceType getResultTypeOfCast() {
            try {
                // Three cases: a plain union casts to at most one item of this type; a union
                // holding a list may give any number of atomic items; otherwise the answer is
                // taken from the union base type.
                if (isPlainType()) {
                    return SequenceType.optional(this);
                } else if (containsListType()) {
                    return SequenceType.ATOMIC_SEQUENCE;
                } else {
                    // Only reached for a non-plain union with no list member, which by isPlainType
                    // means the base type is a union, so this cast succeeds.
                    return ((UserUnionType) getBaseType()).getResultTypeOfCast();
                }
            } catch (MissingComponentException e) {
                // An unresolved member during schema building gives the widest possible result
                // rather than an error.
                return SequenceType.ATOMIC_SEQUENCE;
            }
        }

        /**
         * Ask whether this union type contains a member that is an ID type
         *
         * @return true if one of the member types (including member types of member types) is ID
         */

        public override bool isIdType() {
            // Only direct members are checked here; nesting is covered because a member union
            // answers through this same override.
            foreach (TypeReference member in getMemberTypeReferences()) {
                if (((SimpleType) member.getTarget()).isIdType()) {
                    return true;
                }
            }
            return false;
        }

        /**
         * Ask whether this union type contains a member that is an IDREF or IDREFS type
         *
         * @return true if one of the member types (including member types of member types) is IDREF or IDREFS
         */

        public override bool isIdRefType() {
            foreach (TypeReference member in getMemberTypeReferences()) {
                if (((SimpleType) member.getTarget()).isIdRefType()) {
                    return true;
                }
            }
            return false;
        }

        /**
         * Returns true if this ItemType is marked as being a built-in type
         *
         * @return true if this type is a built-in type
         */

        public override bool isBuiltInType() {
            // even if all the member types are built-in, the union itself is not
            return false;
        }

        /**
         * Returns true if this SimpleType is a list type
         *
         * @return true if this SimpleType is a list type
         */

        public override bool isListType() {
            return false;
        }

        /**
         * Returns true if this SimpleType is a union type
         *
         * @return true if this SimpleType is a union type
         */

        public override bool isUnionType() {
            return true;
        }

        /**
         * Get the UType of a value in this type, that is, the set of primitive types to which it belongs
         *
         * @return the UType that best describes the type
         */

        public UType getUType() {
            // Starts from VOID and adds each member's UType, so a union with no members gives
            // VOID.
            UType m = UType.VOID;
            foreach (TypeReference member in getMemberTypeReferences()) {
                try {
                    SimpleType mem = (SimpleType)member.getTarget();

                    if (mem is PlainType) {
                        m = m.union(((PlainType)mem).getUType());
                    } else {
                        // getUType has no meaning for a union holding a non-plain member, so both
                        // that case and an unresolved member report an unsupported operation.
                        throw new UnsupportedOperationException("Union type is not a plain type");
                    }
                } catch (MissingComponentException err) {
                    throw new UnsupportedOperationException("Union type is not a plain type. " + err.Message);
                }
            }
            return m;
        }

        /**
         * Get a code identifying the "kind" of type for the purposes of the function item subtype rules.
         *
         * @return a single character identifying the kind of type. The character 'A' indicates atomic types, derived
         *         from xs:anyAtomicSequence; 'N' indicates types derived from xs:numeric.
         *         'P' is a pseudo-type matching both 'A' and 'N'. 'E' (empty) indicates a union type whose members are
         *         not plain types.
         */
        public string getBasicAlphaCode() {
            // See spec bug 30666
            return "A";
        }

        /**
         * Returns true if this union includes a member type that is namespace sensitive (xs:QName or xs:NOTATION). However,
         * ENTITY and ENTITIES are no longer treated as namespace sensitive.
         *
         * @return true if the union includes xs:QName or xs:NOTATION
         */

        public override bool isNamespaceSensitive() {
            // Unresolved members count as namespace sensitive, so a value is then handled with
            // namespace resolution rather than without it.
            try {
                foreach (TypeReference member in getMemberTypeReferences()) {
                    if (((SimpleType) member.getTarget()).isNamespaceSensitive()) {
                        return true;
                    }
                }
            } catch (MissingComponentException err) {
                // allow for this to happen during schema construction, since it's used
                // while constructing a literal
                return true;
            }
            return false;
        }



        public override bool validate(SchemaCompiler compiler) {
            bool ok = true;

            // VALIDATING on entry means this type was reached again while its own validation was
            // still in progress, that is, through a circular definition.
            switch (getValidationStatus()) {
                case SchemaValidationStatus.VALIDATED:
                // An already invalid type returns true here so the same error is not reported
                // twice.
                case SchemaValidationStatus.INVALID:
                    // it has already been validated
                    return true;

                case SchemaValidationStatus.VALIDATING:
                    compiler.error("The definition of the union type " + getDescription() + " is circular", this);
                    return false;

                default: {
                    // not validated: save effort by doing the work
                    base.validate(compiler);
                    // Status is set to VALIDATING before members are followed, so any re-entry
                    // through a cycle is detected by the case above.
                    setValidationStatus(SchemaValidationStatus.VALIDATING);
                    // Called for its side effect: it fills in member references inherited from a
                    // union base before the cycle check walks them.
                    getMemberTypeReferences();
                    lookForCycles(new Stack<SchemaComponent>(), compiler);
                    setValidationStatus(SchemaValidationStatus.VALIDATED);
                    break;
                }
            }
            return ok;
        }

        public override void elaborate(SchemaCompiler compiler) {
            foreach (TypeReference member in getMemberTypeReferences()) {
                SimpleType su = (SimpleType)member.getTarget();
                if (su is UserSimpleType) {
                    ((UserSimpleType) su).elaborate(compiler);
                }
            }
            base.elaborate(compiler);
        }

        public override void lookForCycles(Stack<SchemaComponent> references, SchemaCompiler compiler)  {
            // The stack holds the unions currently being followed; finding this type already on it
            // means the definition refers back to itself.
            foreach (SchemaComponent sc in references) {
                if (((SchemaType)sc).isSameType(this)) {
                    compiler.error("The definition of the union type " + getDescription() + " is circular", this);
                    throw new SchemaException("Circular definition found");
                }
            }
            references.Push(this);

            foreach (TypeReference member in getMemberTypeReferences()) {
                // Members that cannot be resolved are skipped here rather than reported.
                member.tryToResolve(compiler, false);
                if (member.isResolved()) {
                    SchemaType memType = (SchemaType)member.getTarget();
                    if (memType is SimpleTypeDefinition) {
                        ((SimpleTypeDefinition) memType).fixup(compiler);
                        // A SimpleTypeDefinition is fixed up first so the check runs on the
                        // working type it stands for.
                        memType = ((SimpleTypeDefinition) memType).getWorkingType();
                    }
                    if (memType is UserUnionType) {
                        ((UserUnionType) memType).lookForCycles(references, compiler);
                        // Walks up the chain of union base types as well, since a cycle can pass
                        // through a restriction's base as well as through members.
                        while (true) {
                            SchemaType baseType = memType.getBaseType();
                            if (!(baseType is UserUnionType)) {
                                break;
                            }
                            ((UserUnionType) baseType).lookForCycles(references, compiler);
                            memType = baseType;
                        }
                    } else if (memType is UserListType) {
                        // A list whose item type is this union is circular too, even though it is
                        // not a direct union member.
                        SimpleType itemType = ((UserListType) memType).getItemType();
                        if (itemType is SimpleTypeDefinition) {
                            ((SimpleTypeDefinition) itemType).fixup(compiler);
                            itemType = ((SimpleTypeDefinition) itemType).getWorkingType();
                        }
                        if (itemType.isSameType(this)) {
                            compiler.error("The definition of the union type " + getDescription() + " is circular", this);
                            throw new SchemaException("Circular definition found");
                        }
                        if (itemType is UserUnionType) {
                            ((UserUnionType) itemType).lookForCycles(references, compiler);
                            while (true) {
                                SchemaType baseType = itemType.getBaseType();
                                if (!(baseType is UserUnionType)) {
                                    break;
                                }
                                ((UserUnionType) baseType).lookForCycles(references, compiler);
                                itemType = (UserUnionType)baseType;
                            }
                        }
                    }
                }
            }
            // Popped on the way out so sibling members that share a type are not taken for a
            // cycle; a thrown SchemaException leaves the stack unpopped.
            references.Pop();
        }

        /**
         * Check whether a given input string is valid
         *
         * @param value    the input string to be checked
         * @param nsResolver a namespace resolver used to resolve any namespace prefixes appearing
         *                 in the content of the value. Can supply null, in which case any namespace-sensitive content
         *                 will be rejected.
         * @param rules   the conversion rules for the configuration
         * @return null if validation succeeds, or a reason for failure if validation fails
         */

        public override ValidationFailure validateContent(UnicodeString value, NamespaceResolver nsResolver, ConversionRules rules) {
            // Holds either an incomplete-schema failure or a facet failure; a member that simply
            // fails to match never sets it.
            ValidationFailure firstFailure = null;
            SimpleType validatingMember = null;
            foreach (TypeReference member in getMemberTypeReferences()) {
                SimpleType mem = null;
                try {
                    mem = (SimpleType) member.getTarget();
                } catch (MissingComponentException e) {
                    // Keeps looking after an unresolved member, so a later member that matches
                    // still makes the value valid.
                    firstFailure = new ValidationFailure(
                        "Cannot validate against union type because the schema is incomplete. " + e.Message);
                }
                if (mem != null) {
                    ValidationFailure failure = mem.validateContent(value, nsResolver, rules);
                    // The first matching member wins; member order decides which type, and so
                    // which facet check, applies.
                    if (failure == null) {
                        validatingMember = mem;
                        break;
                    }
                }
            }
            if (validatingMember != null) {
                // Only a restriction of another union has facets of its own; the value is
                // normalized by the matching member's whitespace rule before they are checked.
                if (getBaseType() is UserUnionType) {
                    try {
                        value = Whitespace.applyWhitespaceNormalization(validatingMember.getWhitespaceAction(), value);
                        AtomicSequence val = validatingMember.getTypedValue(value, nsResolver, rules);
                        firstFailure = checkAgainstFacets(val, value, getExtendedFacetList(), rules);
                    } catch (XPathException e) {
                        firstFailure = new ValidationFailure (
                                "Value " + Err.wrap(value, Err.VALUE) + " does not match base type of union type " + getDescription());
                    }
                } else {
                    firstFailure = null;
                }
            }
            else if (firstFailure == null) {
                firstFailure = new ValidationFailure (
                        "Value " + Err.wrap(value, Err.VALUE) + " does not match any member of union type " + getDescription());
            }
            return firstFailure;
        }

        /**
         * Check an atomic value against possible facets
         *
         * @param value the value to be checked
         * @param rules the conversion rules for the configuration
         * @return null if validation succeeds, or a reason for failure if validation fails
         */

        public ValidationFailure checkAgainstFacets(AtomicValue value, ConversionRules rules) {
            // The canonical lexical form stands in for the original text in any facet that looks
            // at the lexical value, such as pattern.
            return checkAgainstFacets(value, value.getCanonicalLexicalRepresentation(), getExtendedFacetList(), rules);
        }

        /// <summary>
        /// Returns the first member, in declared order, that accepts the text, or null; unresolved
        /// members are passed over.
        /// </summary>
        private SimpleType getMatchingMemberType(UnicodeString value, NamespaceResolver resolver, ConversionRules rules) {
            foreach (TypeReference member in getMemberTypeReferences()) {
                try {
                    SimpleType mem = (SimpleType) member.getTarget();
                    ValidationFailure failure = mem.validateContent(value, resolver, rules);
                    if (failure == null) {
                        return mem;
                    }
                } catch (MissingComponentException err) {
                    // no action - continue to next alternative
                }
            }
            return null;
        }

        /**
         * Get the typed value. This method should only be called when the value is known to be valid.
         *
         * @param value        the string value
         * @param resolver  a namespace resolver used to resolve any namespace prefixes appearing
         *                     in the content of the union value. Can supply null, in which case any namespace-sensitive content
         *                     will be rejected.
         * @param rules       the conversion rules from the configuration
         * @return the typed value. If it is namespace-sensitive, the prefix part of any QName value will be the
         * prefix used in the lexical representation.
         * @throws ValidationException if the value is not valid against this type
         */

        public override AtomicSequence getTypedValue(UnicodeString value, NamespaceResolver resolver, ConversionRules rules)
        {
            AtomicSequence val = null;
            foreach (TypeReference member in getMemberTypeReferences()) {
                SimpleType mem;
                try {
                    mem = (SimpleType) member.getTarget();
                } catch (MissingComponentException err) {
                    ValidationFailure incomplete = new ValidationFailure(
                            "Cannot validate against union type because the schema is incomplete. " + err.Message);
                    incomplete.setSchemaType(this);
                    throw incomplete.makeException();
                }
                try {
                    ValidationFailure failure = mem.validateContent(value, resolver, rules);
                    if (failure == null) {
                        val = mem.getTypedValue(value, resolver, rules);
                        break;
                    }
                } catch (ValidationException err) {
                    // no action - continue to next alternative
                }
            }
            if (val != null) {
                SchemaType baseType = getBaseType();
                if (baseType is UserUnionType) {
                    // The facets of this restriction are checked against the value typed by the
                    // base union, while the result returned is the one typed by the matching
                    // member.
                    AtomicSequence val2 = ((UserUnionType) baseType).getTypedValue(value, resolver, rules);
                    ValidationFailure failure = checkAgainstFacets(val2, value, getExtendedFacetList(), rules);
                    if (failure != null) {
                        throw failure.makeException();
                    }
                }
                return val;
            }
            ValidationFailure ve = new ValidationFailure("Value " + Err.wrap(value, Err.VALUE) + " does not match any member of union type " + getDescription());
            ve.setSchemaType(this);
            throw ve.makeException();
        }


        protected internal override void serializeVariety(SchemaModelSerializer serializer) {
            serializer.emitAttribute("variety", "union");
            // Builds the space-separated memberTypes attribute, for example "A B C" for three
            // members.
            StringBuilder bm = new StringBuilder(64);
            foreach (TypeReference memberRef in getMemberTypeReferences()) {
                SimpleType su = (SimpleType) memberRef.getTarget();
                if (bm.length() != 0) {
                    bm.append(" ");
                }
                bm.append(serializer.getTypeLink(su));
            }
            serializer.emitAttribute("memberTypes", bm.ToString());
        }

        public bool matches(Item item) {
            if (!(item is AtomicValue)) {
                return false;
            }
            foreach (TypeReference member in getMemberTypeReferences()) {
                try {
                    if (((PlainType) member.getTarget()).matches(item)) {
                        return true;
                    }
                } catch (MissingComponentException err) {
                    // An unresolved member ends the search with false, even if a later member
                    // would match.
                    return false;
                }
            }
            return false;
        }

        public ItemType getPrimitiveItemType() {
            return BuiltInAtomicType.ANY_ATOMIC;
        }

        public int getPrimitiveType() {
            return StandardNames.XS_ANY_ATOMIC_TYPE;
        }

        public PlainType getAtomizedItemType() {
            return this;
        }

        public bool isAtomizable(TypeHierarchy th) {
            return true;
        }

        /**
        * For a union type, get the member types that are plain types.
        *
        * @return the list of member types
        */

        public IList<PlainType> getPlainMemberTypes()
        {
            // assumes they are already validated to be plain types
            IList<PlainType> types = new List<PlainType>(10);
            gatherPlainMemberTypes(types);
            return types;
        }

        /// <summary>
        /// A nested union is both added itself, when it is a PlainType, and opened up so its own
        /// members are added after it.
        /// </summary>
        private void gatherPlainMemberTypes(IList<PlainType> s)
        {
            foreach (TypeReference member in getMemberTypeReferences()) {
                SimpleType m = (SimpleType)member.getTarget();
                if (m is PlainType) {
                    s.Add((PlainType)m);
                }
                if (m is UserUnionType) {
                    ((UserUnionType)m).gatherPlainMemberTypes(s);
                }
            }
        }

        /// <summary>
        /// The product of the member priorities: for example members at 0.5 and 0.5 give 0.25, and
        /// no members give 1.
        /// </summary>
        public double getDefaultPriority() {
            try {
                double p = 1d;
                foreach (PlainType cit in getPlainMemberTypes()) {
                    p = p * cit.getDefaultPriority();
                }
                return p;
            } catch (MissingComponentException e) {
                return -1d;
            }
        }

        /**
         * Produce string representation for use in diagnostics; will normally be an EQName unless
         * the type is anonymous
         *
         * @return a string representation of the type
         */
        /*@NotNull*/
        public override String ToString() {
            if (isAnonymousType()) {
                StringBuilder sb = new StringBuilder(256);
                sb.append("union(");
                foreach (TypeReference member in getMemberTypeReferences()) {
                    String lex = member.getTargetComponentName().getDisplayName();
                    sb.append(lex);
                    sb.append(", ");
                }
                // Drops the trailing ", " after the last member; with no members this would cut
                // into "union(" itself.
                sb.setLength(sb.length()-2);
                sb.append(")");
                return sb.ToString();
            } else {
                return getDisplayName();
            }
        }

        /**
         * Produce a string representation of the type name for export purposes. If the type is
         * anonymous, then export it as a union type with parenthesized list of member types.
         *
         * @return A string representation of the type name, in the form of an EQName
         */

        public String toExportString() {
            if (isAnonymousType()) {
                StringBuilder sb = new StringBuilder(256);
                sb.append("union(");
                foreach (TypeReference member in getMemberTypeReferences()) {
                    try {
                        PlainType mem = (PlainType) member.getTarget();
                        sb.append(mem.toExportString());
                    } catch (MissingComponentException err) {
                        // it can only happen for an invalid schema
                        sb.append("xs:anyAtomicType");
                    }
                    sb.append(", ");
                }
                sb.setLength(sb.length() - 2);
                sb.append(")");
                return sb.ToString();
            } else {
                return getEQName();
            }
        }

        /**
         * Get the description of this schema component, for use in diagnostics
         *
         * @return A description of the component
         */
        public override String getDescription() {
            if (isAnonymousType()) {
                return ToString();
            } else {
                return base.getDescription();
            }
        }

        public CoercionPlan getCoercionPlan(int version) {
            // Versions below 40 get the 3.1 coercion rules, and any later version gets the 4.0
            // rules.
            if (version < 40) {
                return UnionCoercionPlan.INSTANCE31;
            } else {
                return UnionCoercionPlan.INSTANCE40;
            }
        }

        public Optional<String> explainMismatch(Item item, TypeHierarchy th) {
            if (item.getGenre() == Genre.ATOMIC) {
                return Optional<String>.of("This is a union type, and the supplied value " +
                                           Err.depict(item) + " of type " +
                                           ((AtomicValue) item).getItemType().getDescription() +
                                           " does not match any of its member types");
            } else {
                return Optional<String>.empty();
            }
        }

        public virtual double getNormalizedDefaultPriority() {
            // Maps a priority in the range -1 to 1 onto 0 to 1; for example 0.25 becomes 0.625,
            // and the -1 given for an unresolved member becomes 0.
            return (this.getDefaultPriority() + 1) / 2;
        }
        public virtual ItemType normalizeItemType() {
            return this;
        }
        public virtual ChoiceItemType asChoiceItemType() {
            return ChoiceItemType.of(this);
        }
    }
}
