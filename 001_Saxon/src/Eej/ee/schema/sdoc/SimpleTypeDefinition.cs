namespace Saxon.Eej.ee.schema.sdoc {
    using NamespaceUri = Saxon.Hej.om.NamespaceUri;
    using AnySimpleType = Saxon.Hej.type.AnySimpleType;
    using BuiltInAtomicType = Saxon.Hej.type.BuiltInAtomicType;
    using ComplexType = Saxon.Hej.type.ComplexType;
    using SchemaType = Saxon.Hej.type.SchemaType;
    using SchemaValidationStatus = Saxon.Hej.type.SchemaValidationStatus;
    using SimpleType = Saxon.Hej.type.SimpleType;
    using System = Saxon.Ejava.lang;
    using ConversionRules = Saxon.Hej.type.ConversionRules;
    using AtomicSequence = Saxon.Hej.om.AtomicSequence;
    using NamespaceResolver = Saxon.Hej.om.NamespaceResolver;
    using XPathException = Saxon.Hej.trans.XPathException;
    using Err = Saxon.Hej.trans.Err;
    using Location = Saxon.Hej.s9api.Location;
    using UnicodeString = Saxon.Hej.str.UnicodeString;
    using StringValue = Saxon.Hej.value.StringValue;
    using Tokenizer = Saxon.Hej.value.Whitespace.Tokenizer;
    using RegularExpression = Saxon.Hej.regex.RegularExpression;
    using EnterpriseConfiguration = Saxon.Eej.config.EnterpriseConfiguration;
    using System;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using Saxon.Hej.expr.sort;
    using Saxon.Hej.@event;
    using Saxon.Hej.om;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// A SimpleTypeDefinition represents a simple type annotation in the schema
    /// tree. This is a true user-defined schema type as distinct from built-in
    /// schema types and simple types that exist within complex types.
    /// <para>For compiled schemas, we hold two type objects: (a) the actual simple type
    /// definition, which will always derive from either a built-in simple type
    /// or another user-defined simple type; and (b) the type that the values will
    /// actually have, which will either be the type itself if it is atomic, or its
    /// base type if the type is a list, or its first member type if the type is a
    /// union. The creator of a simple type must specify whether it is an atomic type,
    /// a list type, or a union type; they cannot be distinguished by examining the content.
    /// If the type is a list, its item type must be atomic. If the type is a union,
    /// its member types must be atomic.</para>
    /// </summary>

    public class SimpleTypeDefinition : UserSimpleType, UserSchemaComponent {
        private bool isSimpleContent = false;
        private TypeReference itemTypeReference;

        /**
        * Separator to be used for list type (when the result of validating an instance
        * is a list type): whitespace separation is the default. For this purpose we always
        * expand xs:NMTOKENS to the equivalent list of xs:NMTOKEN, and xs:ENTITIES to list of xs:ENTITY,
        * since 'derived' list types are not supported by Saxon.
        */
        private RegularExpression tokenSeparator;

        private IList<TypeReference> members;

        UserSimpleType workingType;

        /**
         * Create a top-level SimpleTypeDefinition
         *
         * @param config the Configuration
         */

        public SimpleTypeDefinition(EnterpriseConfiguration config) {
            setConfiguration(config);
        }

        public void setItemTypeReference(TypeReference itemType) {
            this.itemTypeReference = itemType;
        }

        public override bool isAtomicType() {
            return !isListType() && !isUnionType();
        }

        public override bool isListType() {
            return itemTypeReference != null ||
                    getDerivationMethod() == SchemaType.DERIVATION_RESTRICTION && getBaseTypeReference() != null &&
                          ((SimpleType)getBaseType()).isListType();
        }

        public override bool isUnionType() {
            return members != null ||
                    getDerivationMethod() == SchemaType.DERIVATION_RESTRICTION && getBaseTypeReference() != null &&
                          ((SimpleType)getBaseType()).isUnionType();
        }

        public void setIsSimpleContent(bool b) {
            isSimpleContent = b;
        }

        /**
         * Add a member type (for a union type)
         *
         * @param memberType a simple type definition to be added to the list of possible member types
         */

        public void addMemberType(TypeReference memberType) {
            if (members == null) {
                members = new List<TypeReference>(5);
            }
            members.Add(memberType);
        }

        /**
         * Set the token separator (for a list type, or the results of a union type that subclasses
         * xs:NMTOKENS or xs:ENTITIES)
         *
         * @param separator a regular expression object that is used to match tokens
         *                  within strings to be validated against this type
         */

        public void setTokenSeparator(RegularExpression separator) {
            tokenSeparator = separator;
        }

        /**
         * Get the working type, by which we mean the simple type definition whose properties
         * correctly reflect the type of the validated values. This is the type obtained
         * by taking the base type chain, if it is an atomic type, or its base type, if it
         * is a list type, or its first member type if it is a union type. During fixup,
         * the type definitions in the type reference of the baseType attribute will be
         * replaced by this working type. However, this working type is not available until
         * after fixup has been performed.
         *
         * @return the working type of this simple type
         */

        public UserSimpleType getWorkingType() {
            return workingType;
        }

        /**
         * Perform fixup on this component and all subcomponents.
         *
         * @param compiler the Compiler, which collects all named schema components
         *                 into a name pool, allowing references to be resolved. Also
         *                 used to report errors. If errors are reported via the error() method
         *                 of this class, the Compiler must throw an exception to prevent
         *                 further fixup actions.
         * @return true if fixup is successful, false otherwise
         * @throws SchemaException if any fixup error is found and the compiler's
         *                         method throws an exception
         */

        public override bool fixup(SchemaCompiler compiler) {
            // Fixup runs at most once per definition; a type reached again through another
            // reference, or through a cycle while still VALIDATING, returns true at once without
            // repeating the work.
            if (getFixupStatus() != SchemaValidationStatus.UNVALIDATED) {
                return true;
            }
            // Marking VALIDATING before resolving references stops a circular chain of base or
            // member types from recursing forever.
            setFixupStatus(SchemaValidationStatus.VALIDATING);

            // The base type is always local to this simple type. Note that although we set the
            // base type to be xs:anySimpleType, that doesn't mean it has to be anySimpleType by
            // the time validation takes place; if we are validating using BigDecimal, we don't
            // want to have to run validation twice.

            if (getBaseTypeReference() == null) {
                // If base type is unspecified it is xs:anySimpleType: but if this is a list or union,
                // we need to explicitly create a list/union facet to define this
                TypeReference anySimple = new TypeReference(StandardNames.XS_ANY_SIMPLE_TYPE, compiler.getConfiguration(), this);
                // The target is set directly, so this reference never needs resolving, and the
                // unresolved-base branch below is skipped for it.
                anySimple.setTarget(AnySimpleType.INSTANCE);

                setBaseTypeReference(anySimple);
            }

            TypeReference baseRef = getBaseTypeReference();

            // A base that is already resolved keeps its target as it is; only unresolved
            // references are looked up, fixed up and retargeted.
            if (baseRef != null && !baseRef.isResolved()) {
                SchemaType @base = (SchemaType)PreparedSchema.validateReference(baseRef, compiler, true);
                if (@base == null) {
                    setFixupStatus(SchemaValidationStatus.INVALID);
                    return false;
                }
                if (@base is UserSchemaComponent) {
                    if (!((UserSchemaComponent)@base).fixup(compiler)) {
                        setFixupStatus(SchemaValidationStatus.INVALID);
                        return false;
                    }

                    // for type A derived from type B, if B is a simple type or complex type with simple content,
                    // The "base type" of A is set to the working type of B
                    if (@base is SimpleTypeDefinition) {
                        SchemaType newBase = ((SimpleTypeDefinition)@base).getWorkingType();
                        if (newBase != null) {
                            // Retargeting to the working type means this type derives from the
                            // runtime list, union or atomic form of B, not from the schema-level
                            // definition; a null working type leaves the reference pointing at B
                            // itself.
                            baseRef.setTarget(newBase);
                        }
                    } else if (@base.isComplexType()) {
                        if (isSimpleContent) {
                            if (((ComplexType)@base).isSimpleContent()) {
                                if (@base is UserComplexType) {
                                    // It's the content type of the complex type (adjusted to a primitive type if
                                    // it is a list or union type with only one constituent type) - as defined
                                    // in 3.4.2:
                                    TypeReference simpleBase = ((UserComplexType)@base).getSimpleContentTypeReference();
                                    if (simpleBase != null) {
                                        // The result is not used directly; only whether the
                                        // reference became resolved decides success.
                                        PreparedSchema.validateReference(simpleBase, compiler, false);
                                        if (!simpleBase.isResolved()) {
                                            setFixupStatus(SchemaValidationStatus.INVALID);
                                            return false;
                                        }
                                    }
                                    // This runs even when simpleBase is null, so a complex base
                                    // with no simple content type leaves this type with no base
                                    // reference.
                                    setBaseTypeReference(simpleBase);
                                }
                            } else {
                                compiler.error("A complex type with simple content " +
                                                Err.wrap(@base.getDescription()) +
                                                " cannot have a type with complex content as its base type",
                                        this);
                                setFixupStatus(SchemaValidationStatus.INVALID);
                                setValidationStatus(SchemaValidationStatus.INVALID);
                                return false;
                            }
                        } else {
                            compiler.error("A simple type cannot have a complex type " +
                                            Err.wrap(@base.getDescription()) + " as its base type", this);
                            setFixupStatus(SchemaValidationStatus.INVALID);
                            return false;
                        }
                    }
                }
            }

            // This check uses the base after any retargeting above, so a base that is a working
            // type derived from xs:NOTATION is seen by its own fingerprint.
            if (getBaseType().getFingerprint() == StandardNames.XS_NOTATION
                    && getFacet(typeof(EnumerationFacet)) == null) {
                compiler.error("A type derived from xs:NOTATION must have an enumeration facet", this);
                setFixupStatus(SchemaValidationStatus.INVALID);
                setValidationStatus(SchemaValidationStatus.INVALID);
                return false;
            }

            // validate each member type

            if (itemTypeReference != null) {
                // On any failure of the item type, a list of xs:error is still built as the
                // working type, so later lookups find a type rather than null.
                bool wasInvalid = false;
                SchemaType memberType = (SchemaType)PreparedSchema.validateReference(itemTypeReference, compiler, false);
                if (memberType == null) {
                    wasInvalid = true;
                } else if (memberType is UserSchemaComponent) {
                    if (!((UserSchemaComponent)memberType).fixup(compiler)) {
                        wasInvalid = true;
                    } else if (memberType is SimpleTypeDefinition) {
                        SchemaType newMemberType = ((SimpleTypeDefinition)memberType).getWorkingType();
                        if (newMemberType != null) {
                            itemTypeReference.setTarget(newMemberType);
                        }
                    } else if (memberType.isComplexType()) {
                        wasInvalid = true;
                        compiler.error("A list type cannot have a complex type " +
                                        Err.wrap(memberType.getDescription()) + " as its item type", this);
                    }
                }
                // Fixup status becomes INVALID but validation status is left alone here, unlike
                // the facet and NOTATION failures.
                if (wasInvalid) { //recover gracefully
                    UserListType error = makeListType();
                    error.setItemTypeReference(
                            new TypeReference(StandardNames.XS_ERROR, getConfiguration(), this));
                    workingType = error;
                    setFixupStatus(SchemaValidationStatus.INVALID);
                    return false;
                }
            }

            // Check that the member types are already fixed up

            if (members != null) {
                // Unlike the item type, a bad member ends fixup at once with no working type
                // built.
                foreach (TypeReference memberRef in members) {
                    SchemaType memberType = (SchemaType)PreparedSchema.validateReference(memberRef, compiler, false);
                    if (memberType == null) {
                        setFixupStatus(SchemaValidationStatus.INVALID);
                        return false;
                    }
                    if (memberType is SimpleTypeDefinition) {
                        // Only SimpleTypeDefinition members are fixed up here; other user
                        // components are used as resolved.
                        if (!((SimpleTypeDefinition)memberType).fixup(compiler)) {
                            setFixupStatus(SchemaValidationStatus.INVALID);
                            return false;
                        }
                        SchemaType newMemberType = ((SimpleTypeDefinition)memberType).getWorkingType();
                        if (newMemberType != null) {
                            memberRef.setTarget(newMemberType);
                        }
                    } else if (memberType.isComplexType()) {
                        compiler.error("A member of a union type cannot be a complex type " + memberType.getDescription(), this);
                        setFixupStatus(SchemaValidationStatus.INVALID);
                        return false;
                    }
                }
            }

            // Perform fixup and revalidation of subordinate types, restricting facets, etc.

            if (makeWorkingType(compiler)) {
                setFixupStatus(SchemaValidationStatus.VALIDATED);
                return true;
            } else {
                setFixupStatus(SchemaValidationStatus.INVALID);
                setValidationStatus(SchemaValidationStatus.INVALID);
                return false;
            }
        }

        /**
         * Make the working type to be used at runtime for validating the value of this simple type
         *
         * @param compiler the schema compiler
         * @return true if the construction of the working type succeeded; false if it failed, having reported the
         *         errors.
         * @throws SchemaException in the event of fatal errors (i.e. on that fail even if the compiler has
         *                         been set to allow multiple errors)
         */

        private bool makeWorkingType(SchemaCompiler compiler) {
            // A list type gets a working type even when it has errors, with xs:error as the item
            // type, so lookups still succeed.
            if (getDerivationMethod() == SchemaType.DERIVATION_LIST) {
                bool error = false;
                if (checkFacetsForListType(compiler)) {
                    // This cast relies on fixup having resolved the item reference, and on
                    // itemTypeReference being set for a list derivation.
                    SimpleType itemType = (SimpleType)itemTypeReference.getTarget();
                    if (!itemType.allowsDerivation(SchemaType.DERIVATION_LIST)) {
                        error = true;
                        compiler.error("The item type of the list type " + getDescription() +
                                        " disallows derivation by list", this);
                    }
                    // All three checks run, rather than stopping at the first, so every problem
                    // with the item type is reported.
                    if (itemType is ListType) {
                        error = true;
                        compiler.error("The item type of the list type " + getDescription() +
                                        " is itself a list type", this);
                    }
                    if (itemType == BuiltInAtomicType.ANY_ATOMIC ||
                            itemType == AnySimpleType.INSTANCE) {
                        error = true;
                        compiler.error("The item type of the list type " + getDescription() +
                                        " must not be xs:anySimpleType or xs:anyAtomicType", this);
                    }
                } else {
                    error = true;
                }
                UserListType newType = makeListType();
                workingType = newType;
                if (error) {
                    newType.setItemTypeReference(new TypeReference(
                            StandardNames.XS_ERROR, getConfiguration(), this));
                    return false;
                }
                // The item reference was retargeted during fixup, so the working list holds the
                // item's working type.
                newType.setItemTypeReference(itemTypeReference);

            } else if (getDerivationMethod() == SchemaType.DERIVATION_UNION) {
                if (members == null) {
                    members = new List<TypeReference>();
                }
                // An empty union gets a single xs:error member so the working union still has one
                // member and later checks do not meet an empty list.
                if (members.Count == 0) {
                    compiler.error("The union type " + getDescription() + " has no members", this);
                    setFixupStatus(SchemaValidationStatus.INVALID);
                    members.Add(new TypeReference(StandardNames.XS_ERROR, getConfiguration(), this));
                }
                foreach (TypeReference childRef in members) {
                    SimpleType child = (SimpleType)childRef.getTarget();
                    if (!child.allowsDerivation(SchemaType.DERIVATION_UNION)) {
                        compiler.error("The member type " + child.getDescription() + " of the type " + getDescription() + " disallows derivation by union", this);
                        setFixupStatus(SchemaValidationStatus.INVALID);

                        // The member is replaced by the error type, and the loop goes on to report
                        // other members that forbid union.
                        childRef.setTarget(ErrorType.getInstance());
                        continue;
                    }
                }
                UserUnionType newType;
                if (!checkFacetsForUnionType(compiler)) {
                    setFixupStatus(SchemaValidationStatus.INVALID);
                }
                // The union working type is built even when invalid; success is read back from the
                // fixup status.
                newType = makeUnionType();
                newType.setMemberTypeReferences(members);
                workingType = newType;

                return getFixupStatus() != SchemaValidationStatus.INVALID;
            } else {
                SchemaType parentType = getBaseType();
                if (!parentType.allowsDerivation(SchemaType.DERIVATION_RESTRICTION)) {
                    compiler.error("The base type of the type " + getDescription() +
                                    " disallows derivation by restriction", this);
                    setFixupStatus(SchemaValidationStatus.INVALID);
                }
                if (parentType is SimpleTypeDefinition) {
                    // The parent's working type is used when it exists; otherwise it is built here
                    // on demand, since the base may not have finished fixup yet.
                    if (((SimpleTypeDefinition)parentType).workingType != null) {
                        parentType = ((SimpleTypeDefinition)parentType).workingType;
                    } else if (parentType.getValidationStatus() == SchemaValidationStatus.INVALID ||
                            ((SimpleTypeDefinition)parentType).getFixupStatus() == SchemaValidationStatus.INVALID) {
                        setFixupStatus(SchemaValidationStatus.INVALID);

                    } else {
                        ((SimpleTypeDefinition)parentType).makeWorkingType(compiler);
                        parentType = ((SimpleTypeDefinition)parentType).workingType;
                    }
                }

                // Types in the XML Schema namespace are exempt, since built-in types may restrict
                // xs:anySimpleType.
                if (parentType != null && parentType.getFingerprint() == StandardNames.XS_ANY_SIMPLE_TYPE &&
                        !getTypeName().hasURI(NamespaceUri.SCHEMA)) {
                    // this can be caused by the base type reference not being fixed up correctly. Instead the fallback base
                    // type is in use
                    compiler.error("A simple type cannot be derived by restricting xs:anySimpleType", this);
                    setFixupStatus(SchemaValidationStatus.INVALID);
                    // The base is swapped for xs:string so later steps still have a usable base,
                    // although this definition is now invalid.
                    setBaseTypeReference(new TypeReference(
                            BuiltInAtomicType.STRING.getFingerprint(), getConfiguration(), this));
                }

                if (parentType != null && parentType.getFingerprint() == StandardNames.XS_ANY_ATOMIC_TYPE &&
                        !getTypeName().hasURI(NamespaceUri.SCHEMA)) {
                    // this can be caused by the base type reference not being fixed up correctly. Instead the fallback base
                    // type is in use
                    compiler.error("A simple type cannot be derived by restricting xs:anyAtomicType", this);
                    setFixupStatus(SchemaValidationStatus.INVALID);
                    setBaseTypeReference(new TypeReference(
                            BuiltInAtomicType.STRING.getFingerprint(), getConfiguration(), this));
                }

                if (parentType is SimpleType) {
                    //everythings good so far
                    try {
                        // A facet that conflicts with the base is reported and all local facets
                        // are then dropped, so the working type is built with no facets rather
                        // than inconsistent ones.
                        checkFacetsForRestrictedType((SimpleType)parentType, compiler);
                    } catch (Exception err) when (err is SchemaException || err is ValidationException) {
                        compiler.error(err.Message, this);
                        setFixupStatus(SchemaValidationStatus.INVALID);
                        setFacetList(new List<Facet>());
                    }
                    // A restriction of a list stays a list: the working type keeps the parent's
                    // item type and separator.
                    if (parentType is ListType || ((SimpleType)parentType).isListType()) {
                        if (!checkFacetsForListType(compiler)) {
                            setFixupStatus(SchemaValidationStatus.INVALID);
                        }
                        UserListType newType = makeListType();
                        if (parentType is UserListType) {
                            newType.setItemTypeReference(((UserListType)parentType).getItemTypeReference());
                            newType.inheritSeparator((UserListType)parentType);
                        } else {
                            // For a built-in list such as xs:NMTOKENS, the item type is rebuilt as
                            // a reference by fingerprint.
                            newType.setItemTypeReference(new TypeReference(
                                    ((ListType)parentType).getItemType().getFingerprint(),
                                    compiler.getConfiguration(), this));
                        }
                        workingType = newType;

                    } else if (parentType is UserUnionType || ((SimpleType)parentType).isUnionType()) {
                        if (!checkFacetsForUnionType(compiler)) {
                            setFixupStatus(SchemaValidationStatus.INVALID);
                        }
                        UserUnionType newType = makeUnionType();
                        if (parentType is UserUnionType) {
                            newType.setMemberTypeReferences(((UserUnionType)parentType).getMemberTypeReferences());
                        } else if (parentType is SimpleTypeDefinition) {
                            // If the parent is neither a UserUnionType nor a SimpleTypeDefinition,
                            // no member references are set on the new union.
                            newType.setMemberTypeReferences(((SimpleTypeDefinition)parentType).members);
                        }
                        workingType = newType;

                    }
                }

                // When no list or union applies, the restriction is atomic and the working type is
                // a new UserAtomicType with copied properties.
                if (workingType == null) {
                    UserAtomicType newType = new UserAtomicType(getConfiguration());
                    newType.setBaseTypeReference(getBaseTypeReference());
                    newType.setDerivationMethod(getDerivationMethod());
                    newType.setTypeName(getTypeName(), getFingerprint());
                    newType.setFacetList(getLocalFacetList());
                    newType.convertFacetValues();
                    newType.setFinalProhibitions(finalProhibitions);
                    newType.setSystemId(getSystemId());
                    newType.setLineNumber(getLineNumber());
                    newType.setGeneratedId(getGeneratedId());
                    newType.setContainingDeclaration(getContainingDeclarationName(),
                            containingDeclarationIsElement());
                    newType.setRedefinitionLevel(getRedefinitionLevel());
                    newType.setSchemaDocumentURI(getSchemaDocumentURI());
                    workingType = newType;
                }
            }

            // Enumeration merging and the extended facet check run on every working type, so they
            // can mark it INVALID before the status test below.
            workingType.mergeEnumerationFacets(compiler);

            workingType.getExtendedFacetList(); // checks for consistency

            workingType.setContextComponent(getContextComponent()); // for debugging purposes
            // Either the working type's own status or this definition's fixup status being INVALID
            // makes the result false.
            if (workingType.getValidationStatus() == SchemaValidationStatus.INVALID ||
                getFixupStatus() == SchemaValidationStatus.INVALID) {
                setFixupStatus(SchemaValidationStatus.INVALID);
                return false;
            }
            setFixupStatus(SchemaValidationStatus.VALIDATED);
            return true;
        }

        /**
         * Make a union type with the same properties as this simple type definition
         *
         * @return the constructed union type
         */

        private UserUnionType makeUnionType() {
            UserUnionType newType = new UserUnionType(getConfiguration());
            newType.setBaseTypeReference(getBaseTypeReference());
            newType.setDerivationMethod(getDerivationMethod());
            newType.setTypeName(getTypeName(), getFingerprint());
            newType.setFacetList(getLocalFacetList());
            newType.convertFacetValues();
            newType.setFinalProhibitions(finalProhibitions);
            newType.setSystemId(getSystemId());
            newType.setLineNumber(getLineNumber());
            newType.setGeneratedId(getGeneratedId());
            newType.setContainingDeclaration(getContainingDeclarationName(), containingDeclarationIsElement());
            newType.setRedefinitionLevel(getRedefinitionLevel());
            newType.setSchemaDocumentURI(getSchemaDocumentURI());
            return newType;
        }

        /**
         * Make a list type with the same properties as this simple type definition
         *
         * @return the constructed list type
         */

        private UserListType makeListType() {
            UserListType newType = new UserListType(getConfiguration());
            newType.setBaseTypeReference(getBaseTypeReference());
            newType.setDerivationMethod(getDerivationMethod());
            newType.setTypeName(getTypeName(), getFingerprint());
            newType.setFacetList(getLocalFacetList());
            newType.convertFacetValues();
            newType.setFinalProhibitions(finalProhibitions);
            newType.setSystemId(getSystemId());
            newType.setLineNumber(getLineNumber());
            newType.setGeneratedId(getGeneratedId());
            newType.setContainingDeclaration(getContainingDeclarationName(), containingDeclarationIsElement());
            newType.setRedefinitionLevel(getRedefinitionLevel());
            newType.setSchemaDocumentURI(getSchemaDocumentURI());
            // Only list types carry the token separator; union and atomic working types never
            // receive it.
            newType.setTokenSeparator(tokenSeparator);
            return newType;

        }

        private bool checkFacetsForListType(SchemaCompiler compiler) {
            foreach (Facet facet in getLocalFacetList()) {
                global::System.Type facetType = facet.GetType();
                // An exact type match is used, so subclasses of these facet classes are not caught
                // here.
                if (facetType.Equals(typeof(MaxExclusiveFacet)) ||
                    facetType.Equals(typeof(MaxInclusiveFacet)) ||
                    facetType.Equals(typeof(MinExclusiveFacet)) ||
                    facetType.Equals(typeof(MinInclusiveFacet)) ||
                    facetType.Equals(typeof(TotalDigitsFacet)) ||
                    facetType.Equals(typeof(FractionDigitsFacet))) {
                    compiler.error("The " + facetType + " facet is not allowed on the list type " + getDescription(), this);
                    // Returns at the first forbidden facet, so only one error is reported per list
                    // type.
                    return false;
                }
            }
            return true;
        }

        private bool checkFacetsForUnionType(SchemaCompiler compiler) {
            foreach (Facet c in getLocalFacetList()) {
                global::System.Type facetType = c.GetType();
                // Spec now allows these facets for union types
                if (!(facetType.Equals(typeof(PatternFacet)) ||
                    facetType.Equals(typeof(EnumerationFacet)) ||
                    facetType.Equals(typeof(AssertionFacet)))) {
                    compiler.error("The " + c.getName() + " facet is not allowed on the union type " + getDescription(), this);
                    return false;
                }
            }
            return true;
        }

        /**
         * Check that the facets specified in the simple type definition are consistent with
         * the facets of the base type
         *
         * @param base     the base type (or if it is a user-defined type, its working type)
         * @param compiler the schema compiler
         * @throws SchemaException if the facets are not consistent with the base type
         */

        private void checkFacetsForRestrictedType(SimpleType @base, SchemaCompiler compiler) {
            foreach (Facet facet in getLocalFacetList()) {
                facet.checkFacetRestriction(this, @base, compiler);
            }
        }

        // RFE 4519, default (now removed) values on element declarations can be invalid lexical values, which means
        // the established rule of throwing an exception when calling validate() on an invalid schema item no longer
        // holds. We should just return some content here.

        public override bool validate(SchemaCompiler compiler) {
            // A type that failed before a working type existed is reported as invalid instead of
            // throwing.
            return workingType != null && workingType.validate(compiler);
        }

        public override AtomicSequence getTypedValue(UnicodeString value, NamespaceResolver resolver, ConversionRules rules) {
            if (workingType != null) {
                return workingType.getTypedValue(value, resolver, rules);
            }
            // Calling this before fixup is a programming error, not a validation failure.
            throw new System.UnsupportedOperationException(getUnresolvedMessage());
        }

        public override bool isBuiltInType() {
            return false;
        }

        public override bool isNamespaceSensitive() {
            throw new System.UnsupportedOperationException(getUnresolvedMessage());
        }

        public override ValidationFailure validateContent(UnicodeString value, NamespaceResolver nsResolver, ConversionRules rules) {
            if (workingType != null) {
                return workingType.validateContent(value, nsResolver, rules);
            } else if (getValidationStatus() == SchemaValidationStatus.INVALID) {
                // An invalid definition yields a failure value, while one not yet fixed up throws.
                return new ValidationFailure("Cannot validate value, because simple type definition is invalid");
            } else {
                throw new System.UnsupportedOperationException(getUnresolvedMessage());
            }
        }

        public override void serialize(SchemaModelSerializer serializer) {
            if (workingType == null) {
                throw new System.UnsupportedOperationException(getUnresolvedMessage());
            }
            workingType.serialize(serializer);
        }


        protected internal override void serializeVariety(SchemaModelSerializer serializer) {
            throw new System.UnsupportedOperationException(getUnresolvedMessage());
        }

        private string getUnresolvedMessage() {
            return "SimpleTypeDefinition " + this + " should have been resolved by now (" + getDescription() + ") #" + getFingerprint() +
                    ": " + getNamePool().getClarkName(getFingerprint());
        }


    }
}
