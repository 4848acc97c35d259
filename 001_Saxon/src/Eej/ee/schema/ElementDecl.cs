using System;
using System.Collections.Generic;

using JetBrains.Annotations;

using Saxon.Eej.config;
using Saxon.Eej.ee.schema.sdoc;
using Saxon.Ejavax.xml.transform;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.sxpath;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using static Saxon.Hej.type.IElementDecl;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.ee.schema
{


    /// <summary>
    /// Element Declaration Schema Component
    /// </summary>

    public class ElementDecl : SchemaStructure, UserSchemaComponent, SerializableSchemaComponent, ComponentWithValueConstraint, IElementDecl, Term
    {

        private int block;    //  Subset of {extension, restriction, substitution}

        private ModelGroupDefinition containingModelGroup;

        private UserComplexType containingComplexType;

        private IList<IdentityConstraintReference> constraintRefs;

        private int finalProhibitions;
        // Subset of {extension, restriction}

        private int fingerprint = -1;

        private string generatedId;

        private readonly bool global;

        private bool isAbstractDecl;

        private StructuredQName elementName;

        private NamespaceResolver namespaceResolver;
        // for resolving any mappings in the value constraint

        private bool nillable;

        private IList<SimpleComponentReference> substitutionGroupOwners;

        private NamespaceUri targetNamespace;

        private TypeReference typeReference;

        private IList<TypeAlternative> typeAlternatives;

        private ValueConstraint valueConstraint;


        // Complex types containing wildcards that could match uses of this
        // element declaration.
        private ICollection<UserComplexType> complexTypesUsingThisElement = new List<UserComplexType>();


        /// <summary>
        /// Create an element declaration
        /// </summary>
        /// <param name="config">the Configuration</param>
        /// <param name="global">true if the element is a global element, false if it is local</param>
        /// <param name="locator">Source of the schema document, for diagnostics</param>
        public ElementDecl([NotNull] EnterpriseConfiguration config, bool global, SourceLocator locator)
        {
            setLocator(locator);
            this.global = global;
            setConfiguration(config);
            // The constraint list always exists, so callers can iterate it without a null check.
            constraintRefs = new List<IdentityConstraintReference>(3);
        }


        /// <summary>
        /// Set a unique ID for the element declaration.
        /// </summary>
        /// <param name="id">The unique ID.</param>
        public override void setGeneratedId(string id)
        {
            generatedId = id;
        }


        /// <summary>
        /// Set the namespace resolver. This is required if the declared type is QNameOrNotation; it is used to
        /// resolve any QNames used in the "fixed" or "default" values
        /// </summary>

        public void setNamespaceResolver(NamespaceResolver resolver)
        {
            namespaceResolver = resolver;
        }


        /// <summary>
        /// Get the namespace resolver. This is required if the declared type is QNameOrNotation; it is used to
        /// resolve any QNames used in the "fixed" or "default" values.
        /// </summary>
        /// <returns>the namespace resolver</returns>
        public NamespaceResolver getNamespaceResolver()
        {
            return namespaceResolver;
        }


        /// <summary>
        /// Add an identity constraint (uniqueness constraint, key constraint, or keyref constraint) to
        /// this element declaration.
        /// </summary>
        /// <param name="constraint">The constraint to be added.</param>
        public void addIdentityConstraint(IdentityConstraintReference constraint)
        {

            // A null constraint is silently ignored rather than stored.
            if (constraint == null)
            {
                return;
            }
            constraintRefs.Add(constraint);

        }


        /// <summary>
        /// Set the containing complex type, if this element declaration is defined locally
        /// within a complex type.
        /// </summary>
        /// <param name="type">the containing complex type</param>
        public void setContainingComplexType(UserComplexType type)
        {
            containingComplexType = type;
        }


        /// <summary>
        /// Set the containing model group, if this element declaration is defined locally
        /// within a model group definition.
        /// </summary>
        /// <param name="type">the containing model group</param>
        public void setContainingModelGroup(ModelGroupDefinition type)
        {
            containingModelGroup = type;
        }


        /// <summary>
        /// Set the "block" attributes, indicating which derivations are disallowed
        /// </summary>
        /// <param name="block">Subset of {extension, restriction, substitution}</param>
        public void setBlock(int block)
        {
            this.block = block;
        }


        /// <summary>
        /// Get the "block" attributes, indicating which derivations are disallowed
        /// </summary>
        /// <returns>Subset of {extension, restriction, substitution}</returns>
        public int getBlock()
        {
            return block;
        }


        /// <summary>
        /// Set the "final" attributes, indicating which derivations are disallowed for
        /// members of the substitution group
        /// </summary>
        /// <param name="finalValue">Subset of {extension, restriction}</param>
        public void setFinalProhibitions(int finalValue)
        {
            finalProhibitions = finalValue;
        }


        /// <summary>
        /// Set the value constraint
        /// </summary>
        /// <param name="vc">the value constraint required for validation of the element content</param>
        public void setValueConstraint(ValueConstraint vc)
        {
            valueConstraint = vc;
        }


        /// <summary>
        /// Determine whether the element has a value constraint (default value or fixed value)
        /// </summary>
        /// <returns>the value constraint</returns>
        public ValueConstraint getValueConstraint()
        {
            return valueConstraint;
        }


        /// <summary>
        /// Get the derivations that are excluded for members of the substitution group
        /// </summary>
        /// <returns>Subset of {extension, restriction}</returns>
        public int getSubstitutionGroupExclusions()
        {
            return finalProhibitions;
        }


        /// <summary>
        /// Test whether a particular form of derivation is prohibited. The form of derivation used in this
        /// test is between this element and some supplied element.
        /// </summary>
        /// <param name="derivation">Derivation method contemplated</param>
        /// <returns>true if this derivation is permitted, false if it is prohibited</returns>
        public bool allowsDerivation(int derivation)
        {
            // Returns true only when none of the requested derivation bits are among the final
            // prohibitions; for example a derivation of restriction is refused if final contains
            // restriction.
            return ((finalProhibitions & derivation) == 0);
        }


        /// <summary>
        /// Determine whether this element declaration is abstract
        /// </summary>
        /// <returns>true if the element declaration is abstract, false if it is concrete</returns>
        public bool isAbstract()
        {
            return isAbstractDecl;
        }


        /// <summary>
        /// Set whether this element declaration is abstract
        /// </summary>
        /// <param name="isAbstract">true if the element declaration is abstract</param>
        public void setAbstract(bool isAbstract)
        {
            isAbstractDecl = isAbstract;
        }


        /// <summary>
        /// Determine whether the element is nillable
        /// </summary>
        /// <returns>true if the element is nillable</returns>
        public bool isNillable()
        {
            return nillable;
        }


        /// <summary>
        /// Set whether the element is nillable
        /// </summary>
        /// <param name="nillable">true if the element is nillable</param>
        public void setNillable(bool nillable)
        {
            this.nillable = nillable;
        }


        /// <summary>
        /// Determine whether this is a global element declaration
        /// </summary>
        /// <returns>true if this is a global element declaration</returns>
        public bool isGlobal()
        {
            return global;
        }


        /// <summary>
        /// Get the containing complex type definition, if this element declaration appears within a complex type
        /// definition.
        /// </summary>
        /// <returns>(a) the containing complex type definition if this
        /// element declaration appeared in a complex type definition; or (b) null otherwise.</returns>
        public UserComplexType getContainingComplexType()
        {
            return containingComplexType;
        }


        /// <summary>
        /// Get the containing model group, if this element declaration appears within a model group
        /// definition.
        /// </summary>
        /// <returns>(a) the model group definition if this
        /// element declaration appeared in a model group definition; or (b) null otherwise.</returns>
        public ModelGroupDefinition getContainingModelGroup()
        {
            return containingModelGroup;
        }


        /// <summary>
        /// Get the fixed value as a value
        /// </summary>
        /// <returns>the fixed value, as an atomic value, if there is one, otherwise null</returns>
        public AtomicSequence getFixedValue()
        {
            ValueConstraint vc = getFixedValueConstraint();
            return vc == null ? null : vc.getValue();
        }

        /// <summary>
        /// Get the lexical form of the fixed value
        /// </summary>
        /// <returns>the fixed value, as a lexical form, if there is one, otherwise null</returns>
        public UnicodeString getFixedValueLexicalForm()
        {
            ValueConstraint vc = getFixedValueConstraint();
            return vc == null ? null : vc.getLexicalForm();
        }


        /// <summary>
        /// Get a list of any identity constraints associated with this element declaration
        /// </summary>
        /// <returns>the list of identity constraints (references to them)</returns>
        public IList<IdentityConstraintReference> getIdentityConstraints()
        {
            return constraintRefs;
        }


        /// <summary>
        /// Get the name of the element as a lexical QName (prefix:local)
        /// </summary>
        /// <returns>the name of the element</returns>
        public String getDisplayName()
        {
            return elementName.getDisplayName();
        }


        /// <summary>
        /// Get the local name of the element, if it has one
        /// </summary>
        /// <returns>the local name of the element if it has one; otherwise null.</returns>
        public String getName()
        {
            return elementName.getLocalPart();
        }


        /// <summary>
        /// Get the element namespace
        /// </summary>
        /// <returns>the element namespace</returns>
        public NamespaceUri getTargetNamespace()
        {
            return targetNamespace;
        }


        /// <summary>
        /// Get the fingerprint of the type that the element must have.
        /// </summary>
        /// <returns>the fingerprint of the declared type, or -1 if there is none</returns>
        public int getTypeFingerprint()
        {
            return typeReference == null ? -1 : typeReference.getTargetFingerprint();
        }


        /// <summary>
        /// Determine the type of value that the element must have.
        /// </summary>
        /// <returns>the type of value that instances of the element must conform to</returns>
        public SchemaType getType()
        {
            if (typeReference == null)
            {
                // With no type reference at all, the element's type is xs:anyType.
                return AnyType.INSTANCE;
            }
            SchemaType schemaType = (SchemaType)typeReference.getTarget();
            // An unresolved or invalid declared type degrades to xs:anyType rather than failing,
            // so callers always receive a non-null type.
            if (schemaType == null || schemaType.getValidationStatus() == SchemaValidationStatus.INVALID)
            {
                return AnyType.INSTANCE;
            }
            if (schemaType is SimpleTypeDefinition)
            {
                schemaType = ((SimpleTypeDefinition)schemaType).getWorkingType();
                // The simple type is replaced by its working type and written back into the
                // reference, so later calls return the working type directly without repeating the
                // lookup.
                typeReference.setTarget(schemaType);
            }
            return schemaType;
        }


        /// <summary>
        /// Get the set of element declarations whose substitution group properties reference this element
        /// declaration as the head of the substitution group.
        /// </summary>
        /// <returns>the element declarations that directly list this element as their substitution group head</returns>
        [NotNull]
        public ISet<ElementDecl> getSubstitutionGroupOwners()
        {
            if (substitutionGroupOwners != null)
            {
                ISet<ElementDecl> owners = new HashSet<ElementDecl>(substitutionGroupOwners.Count);

                foreach (ComponentReference reference in substitutionGroupOwners)
                {
                    // Each owner reference is assumed to be resolved; an unresolved one is added
                    // as its null target.
                    owners.Add((ElementDecl)reference.getTarget());
                }
                return owners;
            }
            return new HashSet<ElementDecl>();
        }
        /// <summary>
        /// Register a complex type whose wildcards could potentially match
        /// this element declaration
        /// </summary>
        /// <param name="type">the complex type</param>
        public void registerComplexTypeUsingThisElement(UserComplexType type)
        {
            // Registration is serialized by locking this object because several complex types may
            // register concurrently.
            lock (this)
            {

                if (!complexTypesUsingThisElement.Contains(type))
                {
                    complexTypesUsingThisElement.Add(type);
                    // Once more than ten types are registered, the list becomes a hash set so that
                    // the Contains check stays fast as it grows.
                    if (complexTypesUsingThisElement.Count > 10)
                    {
                        // replace the list with a hashset when it grows
                        this.complexTypesUsingThisElement = new HashSet<UserComplexType>(complexTypesUsingThisElement);
                    }
                }
            }

        }

        /// <summary>
        /// Set the element name
        /// </summary>
        /// <param name="elementName">the element name as a structured QName</param>
        public void setElementName(StructuredQName elementName)
        {
            this.elementName = elementName;
            // The fingerprint and target namespace are derived from the name, so this setter must
            // run before getFingerprint or getTargetNamespace are relied upon.
            fingerprint = getConfiguration().getNamePool().allocateFingerprint(elementName.getNamespaceUri(), elementName.getLocalPart());
            this.targetNamespace = elementName.getNamespaceUri();
        }


        /// <summary>
        /// Get the name of the schema component
        /// </summary>
        /// <returns>the element name</returns>
        public StructuredQName getComponentName()
        {
            return elementName;
        }


        /// <summary>
        /// Get the fingerprint of the element name.
        /// </summary>
        /// <returns>the fingerprint of the element name</returns>
        public int getFingerprint()
        {
            return fingerprint;
        }


        /// <summary>
        /// Add a reference to the head of a substitution group of which this element declaration
        /// is a member.
        /// </summary>
        /// <param name="qName">the head element name for the substitution group</param>
        public void addSubstitutionGroupHead(StructuredQName qName)
        {
            if (substitutionGroupOwners == null)
            {
                substitutionGroupOwners = new List<SimpleComponentReference>(2);
            }
            // Each head is held as an unresolved reference by name, and its target is looked up
            // during fixup and validation.
            SimpleComponentReference reference = new SimpleComponentReference(801, qName, getConfiguration());
            reference.setLocator(this);
            substitutionGroupOwners.Add(reference);
        }
        /// <summary>
        /// Set the type of this element particle
        /// </summary>
        /// <param name="type">a reference to the simple or complex type.</param>
        public void setTypeReference(TypeReference type)
        {
            typeReference = type;
        }


        /// <summary>
        /// Add a type alternative
        /// </summary>
        /// <param name="alternative">the new type alternative, in document order</param>
        public void addTypeAlternative(TypeAlternative alternative)
        {
            if (typeAlternatives == null)
            {
                typeAlternatives = new List<TypeAlternative>(5);
            }
            typeAlternatives.Add(alternative);
        }


        /// <summary>
        /// Determine whether the element declaration has any type alternatives
        /// </summary>
        /// <returns>true if there are one or more type alternatives</returns>
        public bool hasTypeAlternatives()
        {
            // The list is created only on the first add, so a non-null list always holds at least
            // one alternative.
            return typeAlternatives != null;
        }


        /// <summary>
        /// Get the local type alternatives
        /// </summary>
        /// <returns>the list of local type alternatives</returns>
        public IList<TypeAlternative> getTypeAlternatives()
        {
            return typeAlternatives;
        }
        

        public override void lookForCycles(Stack<SchemaComponent> references, SchemaCompiler compiler)
        {
            // The stack holds the chain of declarations already visited via substitution group
            // heads; meeting this declaration again means the chain is circular.
            foreach (ElementDecl head in references)
            {
                if (head == this)
                {
                    compiler.error(
                                "Element declaration " + getDisplayName() + " participates in a substitution group " +
                                "whose definition is circular",
                                this);
                    throw new SchemaException("Circular definition found");
                }
                // Every declaration on the current stack is a transitive head of this one, so this
                // element is registered as a member of each of them.
                compiler.addSubstitutionGroupMember(this, head);
            }
            if (substitutionGroupOwners != null)
            {
                // This declaration is pushed only while its own heads are explored and popped
                // afterwards, so the stack always reflects the current path.
                references.Push(this);
                foreach (ComponentReference reference in substitutionGroupOwners)
                {
                    // Heads that cannot be resolved are skipped here; their absence is reported as
                    // a warning by fixupSubstitutionGroup.
                    reference.tryToResolve(compiler, false);
                    if (reference.isResolved())
                    {
                        ((ElementDecl)(reference.getTarget())).lookForCycles(references, compiler);
                    }
                }
                references.Pop();
            }
        }

        /**
         * Ensure that the component is valid without needing to reference any other
         * components.
         *
         * @param compiler The schema factory compiler object. This is used only for
         *                 diagnostics.
         * @return true unless there is a fixup error.
         * @throws SchemaException if the schema is invalid
         */
        public override bool fixup(SchemaCompiler compiler)
        {
            bool ok = true;
            // Fixup runs only once; a re-entrant call during VALIDATING, such as through a cyclic
            // reference, skips the body and overwrites the status from the current ok value.
            if (getFixupStatus() == SchemaValidationStatus.UNKNOWN)
            {
                setFixupStatus(SchemaValidationStatus.VALIDATING);
                if (substitutionGroupOwners != null)
                {
                    foreach (SimpleComponentReference reference in substitutionGroupOwners)
                    {
                        ElementDecl owner = (ElementDecl)PreparedSchema.validateReference(reference, compiler, false);
                        if (owner == null)
                        {
                            setFixupStatus(SchemaValidationStatus.INVALID);
                            // Discarding the owners after a failed lookup stops later phases from
                            // trying to resolve the same missing head.
                            substitutionGroupOwners = null;
                            return false;
                        }
                        // Assignment rather than &= means only the last owner's fixup result is
                        // kept in ok.
                        ok = owner.fixup(compiler);
                    }
                }
                if (typeReference != null && !typeReference.isDangling())
                {
                    SchemaType type;
                    try
                    {
                        type = (SchemaType)PreparedSchema.validateReference(typeReference, compiler, false);
                    }
                    catch (MissingComponentException)
                    {
                        type = null;
                    }
                    if (type == null)
                    {
                        setFixupStatus(SchemaValidationStatus.INVALID);
                        // A failed type reference is replaced by a fresh reference before
                        // returning false, so later calls do not repeat the failed lookup.
                        typeReference = new TypeReference(575, getConfiguration(), this);
                        return false;
                    }
                    if (type is UserSchemaComponent)
                    {
                        ok &= ((UserSchemaComponent)type).fixup(compiler);
                    }
                }
                if (hasTypeAlternatives())
                {
                    foreach (TypeAlternative typeAlternative in getTypeAlternatives())
                    {
                        ok &= typeAlternative.fixup(compiler);
                    }
                }
                foreach (IdentityConstraintReference r in constraintRefs)
                {
                    // Identity constraint references are only attempted here; unresolved ones are
                    // reported during validate.
                    r.tryToResolve(compiler, false);
                }
            }
            setFixupStatus(ok ? SchemaValidationStatus.VALID : SchemaValidationStatus.INVALID);
            return ok;
        }


        public override bool validate(SchemaCompiler compiler)
        {

            if (!isValidationNeeded())
            {
                return true;
            }
            setValidationStatus(SchemaValidationStatus.VALIDATING);
            bool ok = true;
            bool inSubstitutionGroupLoop = true;
            if (typeReference != null)
            {
                typeReference.tryToResolve(compiler, false);
            }
            else if (substitutionGroupOwners != null)
            {
                // With no declared type, the element takes the type of its first substitution
                // group head, validating that head first if it has not yet been validated.
                ElementDecl head = (ElementDecl)PreparedSchema.validateReference(substitutionGroupOwners[0], compiler, false);
                if (head != null)
                {
                    if (head.getValidationStatus() == SchemaValidationStatus.UNKNOWN)
                    {
                        ok = head.validate(compiler);
                    }
                    SchemaType type = head.getType();
                    typeReference = new TypeReference(type.getFingerprint(), getConfiguration(), this);
                    typeReference.setTarget(type);
                    inSubstitutionGroupLoop = false;
                }
                else
                {
                    // If the first head cannot be resolved, the element falls back to xs:anyType
                    // so that validation can continue.
                    typeReference = new TypeReference(AnyType.INSTANCE.getFingerprint(), getConfiguration(), this);
                    typeReference.setTarget(AnyType.INSTANCE);
                    inSubstitutionGroupLoop = false;
                }
            }
            if (typeReference != null)
            {
                PreparedSchema.validateReference(typeReference, compiler, false);
                if (!typeReference.isResolved())
                {
                    setValidationStatus(SchemaValidationStatus.INVALID);
                    // An unresolved type marks the declaration invalid but returns true, so the
                    // caller does not treat it as a hard failure of this pass.
                    return true;
                }
            }

            SchemaType type2 = getType();
            if (type2 != null)
            {
                // Check the element decl is valid against any user-defined type
                if (type2.isComplexType())
                {
                    if (type2 is UserComplexType)
                    {
                        ok &= ((UserComplexType)type2).validate(compiler);
                    }
                }
                else if (type2.isSimpleType())
                {
                    SimpleType st2 = (SimpleType)type2;
                    if (st2 is UserSimpleType)
                    {
                        ok &= ((UserSimpleType)st2).validate(compiler);
                    }
                    // Under XML Schema 1.0 an element whose simple type derives from xs:ID may
                    // have neither a fixed nor a default value; the check is skipped if the type
                    // itself already failed.
                    if (ok && compiler.getLanguageVersion() == SchemaCompiler.VERSION10 &&
                            getValueConstraint() != null && st2.getBuiltInBaseType().getFingerprint() == StandardNames.XS_ID)
                    {
                        compiler.
                                error("An element of type xs:ID must have no fixed or default value", this);
                        ok = false;
                    }
                }

                // Check the fixed and default values are consistent with the type
                if (getFixedValue() != null)
                {
                    ok &= validateSimpleValue(type2, "fixed", compiler);
                }

                if (getDefaultValueLexicalForm() != null)
                {
                    ok &= validateSimpleValue(type2, "default", compiler);
                }

                // check the substitutability of any element names declared in the substitution group
                // attribute (Schema Component Constraint)
                bool mayBeSubstitutable = true;
                // The non-short-circuit & evaluates both operands; the loop runs only when the
                // type came from an explicit type reference (or when neither a type nor a head was
                // present), because when the type was copied from the first head the derivation
                // check against that head would be trivially satisfied.
                if (substitutionGroupOwners != null & inSubstitutionGroupLoop)
                {
                    foreach (ComponentReference reference2 in substitutionGroupOwners)
                    {
                        // On the first pass inSubstitutionGroupLoop is true, and since it never
                        // changes inside the loop every head is checked for type derivation.
                        if (inSubstitutionGroupLoop || !mayBeSubstitutable)
                        {
                            ElementDecl head = (ElementDecl)PreparedSchema.validateReference(reference2, compiler, false);
                            if (head != null)
                            {
                                SchemaType headType = head.getType();
                                try
                                {
                                    compiler.getConfiguration().checkTypeDerivationIsOK(
                                            type2, headType, head.finalProhibitions);
                                }
                                catch (SchemaException err)
                                {
                                    compiler.error("Element " + getDisplayName() +
                                                " cannot be in the substitution group of " + head.getDisplayName() +
                                                ". " + err.Message, this);
                                    ok = false;
                                }
                            }
                        }
                        if (compiler.getLanguageVersion().Equals(SchemaCompiler.VERSION10) && !mayBeSubstitutable)
                        {
                            compiler.
                                    error("In XML Schema 1.0, an element can participate in one substitution group only",
                                    this);
                        }
                        // After the first head has been processed this flag is cleared, so a
                        // second head triggers the single-group error under XML Schema 1.0; for
                        // example two heads report one error, three heads report two.
                        mayBeSubstitutable = false;
                    }
                }

                // handle identity constraints

                foreach (IdentityConstraintReference r in constraintRefs)
                {
                    // Identity constraints are type-checked later against the element's type,
                    // because their targets may not yet be fully validated at this point.
                    compiler.addPendingTypeCheck(r, type2);
                }
            }

            if (hasTypeAlternatives())
            {
                foreach (TypeAlternative typeAlternative in getTypeAlternatives())
                {
                    SchemaType type = typeAlternative.getSchemaType();
                    if (type is UserDefinedType)
                    {
                        ok &= ((UserSchemaComponent)type).validate(compiler);
                    }
                    // check that the alternative is validly derived from the declared type
                    if (type != ErrorType.getInstance())
                    {
                        try
                        {
                            // Each alternative type must derive from the declared type, subject to
                            // this element's final prohibitions.
                            compiler.getConfiguration().checkTypeDerivationIsOK(type, type2, finalProhibitions);
                        }
                        catch (SchemaException e)
                        {
                            compiler.error("Invalid alternative type. " + e.Message, typeAlternative);
                            ok = false;
                        }
                    }
                }
            }


            foreach (IdentityConstraintReference r in constraintRefs)
            {
                r.tryToResolve(compiler, false);
                if (!r.isResolved())
                {
                    compiler.error("Cannot resolve integrity constraint reference " + r.getTargetComponentName().getDisplayName(), this);
                    // An unresolvable identity constraint reference aborts validation at once,
                    // leaving the status as VALIDATING rather than INVALID.
                    return false;
                }
                IdentityConstraint id = (IdentityConstraint)r.getTarget();
                switch (r.getExpectedKindOfConstraint())
                {
                    case StandardNames.XS_KEY:
                        if (!(id is Key))
                        {
                            compiler.error("Target of xs:key reference must be an xs:key element", r);
                            ok = false;
                        }
                        break;
                    case StandardNames.XS_KEYREF:
                        if (!(id is KeyRef))
                        {
                            compiler.error("Target of xs:keyref reference must be an xs:keyref element", r);
                            ok = false;
                        }
                        break;
                    case StandardNames.XS_UNIQUE:
                        if (!(id is Unique))
                        {
                            compiler.error("Target of xs:unique reference must be an xs:unique element", r);
                            ok = false;
                        }
                        break;
                }
            }

            setValidationStatus(ok ? SchemaValidationStatus.VALID : SchemaValidationStatus.INVALID);
            return ok;

        }


        /**
         * Check that a particular element declaration is validly substitutable for this one
         *
         * @param other the element declaration that is proposed as a substitute
         * @return null if substitution is valid, or a snippet of text explaining
         *         why it is not valid
         */

        internal String isValidlySubstitutable(ElementDecl other)
        {
            int otherBlock = other.getBlock();
            if (this == other)
            {
                return null;
            }
            // A member whose own block includes substitution can never replace this head, whatever
            // its type.
            if ((otherBlock & BLOCK_SUBSTITUTION) != 0)
            {
                return "substitution has been blocked";
            }
            // Check the declared type is validly derived from this declared type
            bool validDerivation = false;
            LinkedList<ElementDecl> substitutionGroupMembers = new LinkedList<ElementDecl>();
            substitutionGroupMembers.AddLast(this);
            // This is a breadth-first walk up the head chain starting at this declaration; other
            // is accepted only if it appears somewhere in that chain.
            while (substitutionGroupMembers.Count != 0)
            {
                if (substitutionGroupMembers.Contains(other))
                {
                    validDerivation = true;
                    break;
                }
                ElementDecl next = LinkedListUtils.PollFirst(substitutionGroupMembers);
                LinkedListUtils.AddAll(substitutionGroupMembers, next.getSubstitutionGroupOwners());
            }
            if (!validDerivation)
            {
                return "element declaration is not a member of the substitution group";
            }

            int derivationMethods = 0;
            int blockingMask = otherBlock;
            SchemaType target = getType();
            SchemaType original = other.getType();
            if (original == null)
            {
                original = AnyType.INSTANCE;
            }

            // Walking from this element's type down through base types, it collects every
            // derivation method used and every block on the way, stopping at xs:anyType or at the
            // other element's type.
            while (target != null && target != AnyType.INSTANCE && !target.isSameType(original))
            {
                derivationMethods |= target.getDerivationMethod();
                target = target.getBaseType();
                blockingMask |= target.getBlock();
            }
            // Substitution fails if any derivation method used on that path is blocked by the
            // member or by a type on the path.
            if ((derivationMethods & blockingMask) != 0)
            {
                return "required type derivation method (extension or restriction) has been blocked";
            }
            return null;
        }

        
        /**
         * Check that the value of the "fixed" or "default" attribute is valid
         *
         * @param type     the simple or complex type against which the value is validated
         * @param property "fixed" or "default"
         * @param compiler current schema compiler
         */
        private bool validateSimpleValue(SchemaType type, String property, SchemaCompiler compiler)
        {
            SimpleType std;
            if (type.isSimpleType())
            {
                std = (SimpleType)type;
            }
            else
            {
                // For a complex type the value is checked against its simple content type; mixed
                // content that is emptiable is treated as xs:string, and any other content cannot
                // carry a value.
                if (((ComplexType)type).isSimpleContent())
                {
                    std = ((ComplexType)type).getSimpleContentType();
                }
                else
                {
                    if (((ComplexType)type).isMixedContent())
                    {
                        if (!((ComplexType)type).isEmptiable())
                        {
                            compiler.
                                    error("An element with mixed content may have a " + property +
                                            " value only if its type is emptiable", this);
                            return false;
                        }
                        std = BuiltInAtomicType.STRING;
                    }
                    else
                    {
                        compiler.error("An element with a " + property + " value must have simple or mixed content", this);
                        return false;
                    }
                }
            }
            if (std is SimpleTypeDefinition)
            {
                if (!((SimpleTypeDefinition)std).validate(compiler))
                {
                    return false;
                }
                std = ((SimpleTypeDefinition)std).getWorkingType();
            }
            // Without a value constraint there is nothing to check; otherwise the typed value is
            // built against the resolved simple type, using the namespace resolver for any QName
            // values.
            return valueConstraint == null ||
                    valueConstraint.makeTypedValue(compiler, std, getNamespaceResolver(), this);
        }


        /// <summary>
        /// Check that the substitution group head exists (used to provoke a warning if it doesn't).
        /// </summary>
        protected internal void fixupSubstitutionGroup(SchemaCompiler compiler)
        {
            if (substitutionGroupOwners != null)
            {
                foreach (ComponentReference reference in substitutionGroupOwners)
                {
                    ElementDecl owner = (ElementDecl)PreparedSchema.validateReference(reference, compiler, false);
                    if (owner == null)
                    {
                        String text = "Element " + Err.wrap(reference.getTargetComponentName().getDisplayName(), Err.ELEMENT) +
                                " is referenced as head of a substitution group for " +
                                Err.wrap(getDisplayName()) +
                                ", but is not declared in the schema";
                        compiler.warning(text, "SXSD1003", this);
                    }
                }
                // The cycle check starts with an empty stack, so this declaration becomes the root
                // of the path.
                lookForCycles(new Stack<SchemaComponent>(), compiler);
            }
        }


        /// <summary>
        /// Test whether this element declaration is a duplicate declaration of something equivalent to
        /// another element declaration. Because XSLT import does not respect the XSD schema
        /// inclusion rules, we can get textual duplicates.
        /// </summary>
        /// <param name="other">the declaration that it is to be compared with.</param>
        /// <returns>Return true if this declaration is a textual duplicate of the other
        /// declaration (meaning, they originated from identical XML text)</returns>
        public bool isSameDeclaration(ElementDecl other)
        {

            if (this == other)
            {
                return true;
            }
            if (getFingerprint() != other.getFingerprint())
            {
                return false;
            }
            // generatedId is dereferenced without a null check, so a generated id must be set
            // before this comparison is used.
            if (!(generatedId.Equals(other.generatedId)))
            {
                return false;
            }
            if (getBlock() != other.getBlock())
            {
                return false;
            }
            if (getSubstitutionGroupExclusions() != other.getSubstitutionGroupExclusions())
            {
                return false;
            }
            // The type is compared only when both declarations have a type reference; if either
            // has none, the declarations are treated as the same.
            if (typeReference != null && other.typeReference != null)
            {
                if (typeReference.isAnonymousType())
                {
                    return other.typeReference.isAnonymousType();
                }
                else
                {
                    return typeReference.getTargetFingerprint() == other.typeReference.getTargetFingerprint();
                }
            }
            return true;
        }


        /// <summary>
        /// Test whether two element declarations have the same effective type table
        /// </summary>
        /// <param name="other">the declaration to be compared with this one</param>
        /// <returns>true if the two declarations have identical type tables and the same declared type.</returns>
        public bool hasSameTypeTable(ElementDecl other)
        {

            if (isSameDeclaration(other))
            {
                return true;
            }
            // When neither declaration has alternatives the type tables match, even if the
            // declared types differ.
            if (typeAlternatives == null && other.typeAlternatives == null)
            {
                return true;
            }
            if (typeAlternatives == null || other.typeAlternatives == null)
            {
                return false;
            }
            if (typeAlternatives.Count != other.typeAlternatives.Count)
            {
                return false;
            }
            if (!getType().isSameType(other.getType()))
            {
                return false;
            }
            for (int i = 0; i < typeAlternatives.Count; i++)
            {
                TypeAlternative ta = typeAlternatives[i];
                TypeAlternative ta2 = other.typeAlternatives[i];
                XPathExpression t1 = ta.getCondition();
                XPathExpression t2 = ta2.getCondition();
                if ((t1 == null) != (t2 == null))
                {
                    return false;
                }
                if (t1 != null)
                {
                    if (!t1.getInternalExpression().isEqual(t2.getInternalExpression()))
                    {
                        return false;
                    }
                }
                if (!ta.getDefaultElementNamespace().Equals(ta2.getDefaultElementNamespace()))
                {
                    return false;
                }
                if (!ta.getBaseURI().Equals(ta2.getBaseURI()))
                {
                    return false;
                }
                if (!ta.getSchemaType().isSameType(ta2.getSchemaType()))
                {
                    return false;
                }

                // The alternatives' namespace contexts must bind exactly the same prefixes to the
                // same URIs: every prefix of the second context must appear in the first, and each
                // prefix of the first must map to an equal URI in both.
                ISet<String> prefixes = new HashSet<String>();
                IEnumerator<String> e1 = ta.getNamespaceContext().iteratePrefixes();
                while (e1.MoveNext())
                {
                    prefixes.Add(e1.Current);
                }
                IEnumerator<String> e2 = ta2.getNamespaceContext().iteratePrefixes();
                while (e2.MoveNext())
                {
                    String prefix = e2.Current;
                    if (!prefixes.Contains(prefix))
                    {
                        return false;
                    }
                }
                foreach (String prefix in prefixes)
                {
                    if (!(ta.getNamespaceContext().getURIForPrefix(prefix, false).Equals(ta2.getNamespaceContext().getURIForPrefix(prefix, false))))
                    {
                        return false;
                    }
                }
            }
            return true;
        }


        public override String ToString()
        {
            return "ElementDeclaration " + getName();
        }


        /// <summary>
        /// Serialize the element declaration schema component
        /// </summary>
        /// <param name="serializer">the serializer to be used</param>
        public void serialize(SchemaModelSerializer serializer) {
            String elementDeclID = serializer.getId(this, true);

            serializer.startElement("element");
            serializer.emitAttribute("id", elementDeclID);
            // The target namespace is emitted only alongside a name, and only when it is not
            // empty.
            if (getName() != null) {
                serializer.emitAttribute("name", getName());
                if (!getTargetNamespace().isEmpty()) {
                    serializer.emitAttribute("targetNamespace", getTargetNamespace().ToString());
                }
            }

            serializer.emitAttribute("type",  serializer.getTypeLink(getType()));

            serializer.emitAttribute("global", isGlobal() ? "true" : "false");
            // Only local declarations record their containing complex type; a local declaration
            // inside a model group records no parent here.
            if (!isGlobal() && getContainingComplexType() != null) {
                serializer.emitAttribute("containingComplexType",
                                         serializer.getId(getContainingComplexType(), false));
            }

            if (getDefaultValueLexicalForm() != null) {
                serializer.emitAttribute("default", getDefaultValueLexicalForm().ToString());
            }

            serializer.emitAttribute("nillable", isNillable() ? "true" : "false");

            // The final and block bitmasks are written as space-separated keyword lists in a fixed
            // order, for example extension plus restriction becomes "extension restriction".
            if (finalProhibitions != 0) {
                String s = "";
                if ((finalProhibitions & BLOCK_EXTENSION) != 0) {
                    s = "extension";
                }
                if ((finalProhibitions & BLOCK_RESTRICTION) != 0) {
                    s += (s.Length == 0 ? "" : " ") + "restriction";
                }
                serializer.emitAttribute("final", s);
            }
            if (block != 0) {
                String s = "";
                if ((block & BLOCK_EXTENSION) != 0) {
                    s = "extension";
                }
                if ((block & BLOCK_RESTRICTION) != 0) {
                    s += (s.Length == 0 ? "" : " ") + "restriction";
                }
                if ((block & BLOCK_SUBSTITUTION) != 0) {
                    s += (s.Length == 0 ? "" : " ") + "substitution";
                }
                serializer.emitAttribute("block", s);
            }

            serializer.emitAttribute("abstract", isAbstractDecl ? "true" : "false");


            if (substitutionGroupOwners != null) {
                foreach (ComponentReference reference in substitutionGroupOwners) {
                    serializer.startElement("substitutionGroupAffiliation");
                    serializer.emitAttribute("ref", serializer.getId(reference.getTarget(), false));
                    serializer.endElement();
                }
            }

            if (hasTypeAlternatives()) {
                foreach (TypeAlternative alternative in getTypeAlternatives()) {
                    alternative.serialize(serializer);
                }
            }

            foreach (IdentityConstraintReference r in getIdentityConstraints()) {
                serializer.startElement("identityConstraint");
                serializer.emitAttribute("ref", serializer.getId((IdentityConstraint)r.getTarget(), false));
                serializer.endElement();
            }

            if (getValueConstraint() != null) {
                getValueConstraint().serialize(serializer);
            }

            serializer.endElement();
        }

        

        public override FunctionItem getComponentAsFunction()
        {
            // The lambdas capture this declaration, so the returned function reads its properties
            // at call time rather than copying them.
            ElementDecl thisDecl = this;
            return accessorFunction(arg => {
                string property = arg.head().getStringValue();
                switch (property)
                {
                    case "class":
                        return SV_ELEMENT_DECLARATION;
                    case "implementation":
                        return new ObjectValue<ElementDecl>(thisDecl);
                    case "name":
                        return new StringValue(getName(), BuiltInAtomicType.NCNAME);
                    case "target namespace":
                        return new AnyURIValue(getTargetNamespace().toUnicodeString());
                    case "type definition":
                        return getType().getComponentAsFunction();
                    case "type table":
                        if (hasTypeAlternatives())
                        {
                            return accessorFunction(arg1 => {
                                string property1 = arg1.head().getStringValue();
                                switch (property1)
                                {
                                    case "class":
                                        return SV_TYPE_TABLE;
                                    case "alternatives":
                                        IList<Item> alternatives = new List<Item>();
                                        foreach (TypeAlternative ta in getTypeAlternatives())
                                        {
                                            alternatives.Add(ta.getComponentAsFunction());
                                        }
                                        return SequenceExtent.makeSequenceExtent(alternatives);
                                    case "default type definition":
                                        // The default type definition is the last alternative in
                                        // document order.
                                        return typeAlternatives[typeAlternatives.Count - 1].getComponentAsFunction();
                                    default:
                                        return EmptySequence.INSTANCE;
                                }
                            } );
                        }
                        return EmptySequence.INSTANCE;
                    case "scope":
                        return accessorFunction(arg2 => {
                            string property2 = arg2.head().getStringValue();
                            switch (property2)
                            {
                                case "class":
                                    return SV_SCOPE;
                                case "variety":
                                    return isGlobal() ? SV_GLOBAL : SV_LOCAL;
                                case "parent":
                                    // A global declaration has no parent; a local one reports its
                                    // complex type first, then its model group.
                                    if (isGlobal())
                                    {
                                        return EmptySequence.INSTANCE;
                                    }
                                    if (getContainingComplexType() != null)
                                    {
                                        return getContainingComplexType().getComponentAsFunction();
                                    }
                                    if (getContainingModelGroup() != null)
                                    {
                                        return getContainingModelGroup().getComponentAsFunction();
                                    }
                                    return EmptySequence.INSTANCE;
                                default:
                                    return EmptySequence.INSTANCE;
                            }
                        } );
                    case "value constraint":
                        return getValueConstraintAsFunction(this);
                    case "nillable":
                        return BooleanValue.get(isNillable());
                    case "identity-constraint definitions":
                        IList<Item> refs = new List<Item>();
                        foreach (IdentityConstraintReference r in getIdentityConstraints())
                        {
                            refs.Add(((IdentityConstraint)r.getTarget()).getComponentAsFunction());
                        }
                        return SequenceExtent.makeSequenceExtent(refs);
                    case "substitution group affiliations":
                        IList<Item> heads = new List<Item>();
                        foreach (ElementDecl head in getSubstitutionGroupOwners())
                        {
                            heads.Add(head.getComponentAsFunction());
                        }
                        return SequenceExtent.makeSequenceExtent(heads);
                    case "substitution group exclusions":
                        IList<AtomicValue> exclusions = new List<AtomicValue>();
                        if ((getSubstitutionGroupExclusions() & BLOCK_EXTENSION) != 0)
                        {
                            exclusions.Add(SV_EXTENSION);
                        }
                        if ((getSubstitutionGroupExclusions() & BLOCK_RESTRICTION) != 0)
                        {
                            exclusions.Add(SV_RESTRICTION);
                        }
                        return new AtomicArray(exclusions);
                    case "disallowed substitutions":
                        IList<AtomicValue> disallowed = new List<AtomicValue>();
                        if ((getBlock() & BLOCK_EXTENSION) != 0)
                        {
                            disallowed.Add(SV_EXTENSION);
                        }
                        if ((getBlock() & BLOCK_RESTRICTION) != 0)
                        {
                            disallowed.Add(SV_RESTRICTION);
                        }
                        if ((getBlock() & BLOCK_SUBSTITUTION) != 0)
                        {
                            disallowed.Add(SV_SUBSTITUTION);
                        }
                        return new AtomicArray(disallowed);
                    case "abstract":
                        return BooleanValue.get(isAbstract());
                    default:
                        return EmptySequence.INSTANCE;
                }
            } );
        }

        private static readonly StringValue SV_ELEMENT_DECLARATION = new StringValue(Latin1.of("Element Declaration"));
        private static readonly StringValue SV_TYPE_TABLE = new StringValue(Latin1.of("Type Table"));
        private static readonly StringValue SV_SCOPE = new StringValue(Latin1.of("Scope"));
        private static readonly StringValue SV_GLOBAL = new StringValue(Latin1.of("global"));
        private static readonly StringValue SV_LOCAL = new StringValue(Latin1.of("local"));
        private static readonly StringValue SV_EXTENSION = new StringValue(Latin1.of("extension"));
        private static readonly StringValue SV_RESTRICTION = new StringValue(Latin1.of("restriction"));
        private static readonly StringValue SV_SUBSTITUTION = new StringValue(Latin1.of("substitution"));

        public bool apparentlyEquals(Object other)
        {
            if (!(other is ElementDecl))
            {
                return false;
            }
            if (Object.ReferenceEquals(this, other))
            {
                return true;
            }
            ElementDecl i = (ElementDecl)other;
            // Two declarations are apparently equal when their fingerprints, types, block and
            // final sets agree; fixed values are compared only when this declaration has one.
            return getFingerprint() == i.getFingerprint() &&
                    PreparedSchema.apparentlyEqual(getType(), i.getType()) &&
                    getBlock() == i.getBlock() &&
                    getSubstitutionGroupExclusions() == i.getSubstitutionGroupExclusions() &&
                    (getFixedValueLexicalForm() == null || getFixedValueLexicalForm().Equals(i.getFixedValueLexicalForm()));
        }

        public override int GetHashCode()
        {
            // The hash is the name fingerprint, so declarations with the same name share a hash
            // code.
            return getFingerprint();
        }

        /// <summary>
        /// Get the fixed value constraint, if there is one.
        /// </summary>
        /// <returns>the fixed value constraint, if there is one, otherwise null</returns>
        public virtual ValueConstraint getFixedValueConstraint()
        {
            ValueConstraint vc = getValueConstraint();
            return vc != null && vc.getVariety() == ValueConstraint.Variety.FIXED ? vc : null;
        }

        /// <summary>
        /// Get the default value constraint, if there is one.
        /// </summary>
        /// <returns>the default value constraint, if there is one, otherwise null</returns>
        public virtual ValueConstraint getDefaultValueConstraint()
        {
            ValueConstraint vc = getValueConstraint();
            return vc != null && vc.getVariety() == ValueConstraint.Variety.DEFAULT ? vc : null;
        }


        /// <summary>
        /// Get the value constraint (fixed or default) applying to the content of the element, as a function
        /// mapping input values to output values
        /// </summary>
        /// <param name="att">the attribute decl or element decl holder of the value constraint</param>
        /// <returns>a function mapping an input value to zero or one output values.</returns>
        public virtual Sequence getValueConstraintAsFunction(ComponentWithValueConstraint att)
        {
            return getValueConstraint() == null ? EmptySequence.INSTANCE : getValueConstraint().asFunction();
        }

        /// <summary>
        /// Get the lexical form of the default value.
        /// </summary>
        /// <returns>the default value, as a Lexical Form, if there is one, otherwise null</returns>
        public virtual UnicodeString getDefaultValueLexicalForm()
        {
            ValueConstraint vc = getDefaultValueConstraint();
            return vc == null ? null : vc.getLexicalForm();
        }

        /// <summary>
        /// Get the default value as a value.
        /// </summary>
        /// <returns>the default value, as an atomic value, if there is one, otherwise null</returns>
        public virtual AtomicSequence getDefaultValue()
        {
            ValueConstraint vc = getDefaultValueConstraint();
            return vc == null ? null : vc.getValue();
        }


    }
}
