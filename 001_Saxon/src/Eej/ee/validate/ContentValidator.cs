using Saxon.Hej.om;

namespace Saxon.Eej.ee.validate {
    using Saxon.Ejava.util;
    using Saxon.Hej;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using System;
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.expr.parser;
    using Saxon.Eej.ee.schema;
    using Saxon.Hej.@event;
    using Saxon.Hej.str;
    using Saxon.Hej.sxpath;
    using XdmValue = Saxon.Api.XdmValue;
    using XmlProcessingIncident = Saxon.Hej.trans.XmlProcessingIncident;
    using Location = Saxon.Hej.s9api.Location;
    using Validation = Saxon.Hej.lib.Validation;

    /**
 * This class is the superclass of several kinds of validator that can appear in a validation pipeline. There are four
 * different validators for specific kinds of content: {@link SimpleContentValidator} for an element with simple content,
 * {@link ComplexContentValidator} for an element with complex content, and {@link AnyTypeValidator} for an element
 * whose content is expected to by of type <code>xs:anyType</code>. For an <code>xs:anySimpleType</code> we use a
 * {@link SimpleContentValidator} with no particular expected type (it allows any atomic value).
 *
 * <p>For all of these kinds of content, if validation against the expected element name or type fails, we normally
 * don't throw an immediate error, but instead we change the ValidationContext. This ensures that any schema-defined
 * default is expanded in the absence of an element. The "grumpy" validators detect the failure immediately. The
 * {@link AttributeValidator} is for validation of attribute values (when called from a {@link ComplexContentValidator})
 * </p>
 *
 * <p>This ContentValidator variant is only used when schema validation is requested.</p>
 */

    public abstract class ContentValidator : ValidatingFilter {

        /**
         * For each start element, the child ContentValidator used to validate its content.
         * That is, a ContentValidator is a validator for a particular kind of content, and the
         * {@link #startElement} method returns the validator to be used for validating the content
         * of the element.
         */

        protected internal ContentValidator childValidator = null;

        /// <summary>
        /// Element name recorded only for diagnostics; it is used in error messages through
        /// getContainingElementName, and null there yields the bare word "element".
        /// </summary>
        private StructuredQName containingElement;

        private Location containingElementLocation;

        /**
         * If xsi:nil="true" has been found for the containing element, the value of this variable is set to true
         */

        protected internal bool nilled = false;

        /**
         * Indicate the nillability of the containing element: allowed, disallowed, or ignored (the latter
         * generally means that the element is being validated without an element declaration).
         */

        private Nillability nillability;

        /**
         * The element declaration registered from a higher (parent) constraint checker, at the point where the
         * schema "startElement" constraints are applied.
         */

        private ElementDecl elementDecl = null;

        /**
         * The annotation of the current element happens to be a Java object SchemaType. This is the type against which
         * the child elements of this element must be validated.
         */

        private SchemaType annotation = Untyped.INSTANCE;

        /**
         * Temporary storage for messages to be used when reporting validation errors
         */

        protected internal IList<string> pendingMessages;

        /**
         * The in-scope NamespaceResolver for the element being validated, giving access to namespaces used in QNames
         * in attribute values
         */

        private NamespaceResolver namespaceResolver = null;


        /// <summary>
        /// A new validator starts with no element declaration, no namespace resolver, nilled false
        /// and annotation xs:untyped; makeValidator fills these in after construction.
        /// </summary>
        public ContentValidator(Receiver next) : base(next)
        {
        }

        public abstract SchemaType getSchemaType();

        /**
         * Get a child validator to handle the content of an element
         *
         * @return The appropriate child validator
         */

        protected internal abstract ContentValidator getChildValidator();

        /**
         * Set the containing element name, for diagnostics
         * @param name the containing element name
         * @param locationId id to locate it in the source
         */
        public void setContainingElement(StructuredQName name, Location locationId) {
            containingElement = name;
            containingElementLocation = locationId;
        }

        /**
         * Set the element declaration for an element validator (this is held on the ContentValidator associated with
         * the element itself, not the ContentValidator used to validate its own content).
         * @param decl the element declaration
         */
        protected internal void setElementDeclaration(ElementDecl decl) {
            elementDecl = decl;
        }

        /**
         * Get the element declaration for an element validator (this is held on the ContentValidator associated with
         * the element itself, not the ContentValidator used to validate its own content).
         * @return the element declaration if there is one, otherwise null
         */
        protected internal ElementDecl getElementDeclaration() {
            return elementDecl;
        }

        /**
         * Get the name of the containing element, for diagnostics
         * @return the containing element name, if known
         */
        public StructuredQName getContainingElement() {
            return containingElement;
        }

        /**
         * Get the location of the containing element, for use in error reporting
         *
         * @return the location of the containing element in the source
         */

        public Location getContainingElementLocationId() {
            return containingElementLocation;
        }

        /**
         * Get the context containing the error, in the form "element {name}"
         * @return the message fragment as an escaped string
         */
        protected internal string getContainingElementName() {
            StructuredQName content = getContainingElement();
            return content == null ? "element" : "element " + Err.wrap(content.getDisplayName(), Err.ELEMENT);
        }

        /**
         * Set the in-scope namespace context of the element being validated
         *
         * @param resolver the namespace context
         */

        internal void setNamespaceResolver(NamespaceResolver resolver) {
            namespaceResolver = resolver;
        }

        /**
         * Set the annotation on the current type. In the case of an element, this (on the ContentValidator for the
         * element) represents the element type; in the case of element content it represents the type against which
         * the child elements of the current element will be validated. Not that the element type was already
         * established in the ValidationContext prior to the startElement call, so it is ignored by
         * ContentValidator.
         *
         * @param annotation the schema type
         */

        protected internal void setAnnotation(SchemaType annotation) {
            this.annotation = annotation;
        }

        /**
         * Get the annotation on the current type. In the case of an element, this (on the ContentValidator for the
         * element) represents the element type; in the case of element content it represents the type against which
         * the child elements of the current element will be validated. Not that the element type is already
         * established in the ValidationContext prior to the startElement call (by calling XSIType.getTypeExpected())
         */

        protected internal SchemaType getAnnotation() {
            return annotation;
        }

        /**
         * Get the in-scope NamespaceResolver of the element being validated
         *
         * @return the namespace context
         */

        public NamespaceResolver getNamespaceResolver() {
            return namespaceResolver;
        }

        /**
         * Set the nillability of the element being validated
         * @param nillability indicates whether xsi:nil should be allowed
         */
        public void setNillability(Nillability nillability) {
            this.nillability = nillability;
        }

        /**
         * Say whether nillable content is acceptable
         * @return the content
         */
        public Nillability getNillability() {
            return nillability;
        }

        /**
         * Set the Nilled Status, used for an element that is being validated
         * <p>The Nilled Status is set to true if the element being validated has xsi:nil="true"</p>
         * <p>The Nilled status is set to false if the element being validated does not have xsi:nil="true"</p>
         * @param nilled the nill status.
         */
        public void setNilled(bool nilled) {
            this.nilled = nilled;
        }

        /**
         * Ask whether the Nilled status is true for the element being validated
         * @return for an element, whether the nilled value is set to true or false. For other
         * nodes, returns false.
         */
        public bool isNilled() {
            return nilled;
        }

        /**
         * Notify the start of an element.
         * @param elemName the element name
         * @param type the statically-known type of the element, or null if unknown
         * @param attributes the attributes of the element, excluding any that define namespace undeclarations
         * @param namespaces the in-scope namespace bindings for the element, as an efficient-to-access object
         * @param location location of the event in the source
         * @param properties bit-significant properties of the element node
         * @throws XPathException if the event is invalid
         */

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties) {
            // The child validator is fetched once per start tag, and the same instance is then
            // used both to supply the element declaration and to validate the attributes, so those
            // two steps always agree.
            ContentValidator child = getChildValidator();
            // The element declaration is passed to the constraint checker before the attributes
            // are validated, so that identity constraints already know the declaration when they
            // see the element's attributes.
            if (getConstraintChecker() != null) {
                ElementDecl edecl = child.getElementDeclaration();
                if (edecl != null) {
                    getConstraintChecker().setElementDeclaration(edecl);
                }
            }
            // Attribute validation may need extra namespace bindings, for example for QName-valued
            // defaults it adds, and reports them through this list.
            IList<NamespaceBinding> additionalNamespaces = new List<NamespaceBinding>();
            // The resolver is set before validateAttributes because QName-valued attributes are
            // resolved against the element's in-scope namespaces.
            child.setNamespaceResolver(namespaces);
            AttributeMap newatts = child.validateAttributes(attributes, additionalNamespaces);

            // Each added binding is folded into the namespace map before the start tag is passed
            // on, so that prefixes used in the corrected attributes are declared on the output
            // element.
            foreach (NamespaceBinding binding in additionalNamespaces) {
                namespaces = namespaces.put(binding.getPrefix(), binding.getNamespaceUri());
            }

            // A ValidationException from further down the pipeline is reported as a recoverable
            // validation error at this element's location and not rethrown, so validation carries
            // on after it.
            try {

                nextReceiver.startElement(elemName, type, newatts, namespaces, location, properties);
            } catch (Saxon.Hej.type.ValidationException e) {
                reportValidationError(e.getValidationFailure(), true, location);
            }
        }

        /**
         * Factory method to make a <code>ContentValidator<</code> for an element. The method returns subclasses of
         * ContentValidator according to the nature of the content type of the element
         * @param decl the element declaration. May be null if the element is not declared.
         * @param elementName the name of the containing element
         * @param locationId location of the element in the source
         * @param validationContext the validation context to be used
         * @param governingType identifies an explicit type for this element (for example xsi:type="xs:date"),
         * or null if none is set
         * @param validation the validation mode to be applied
         * @param pipe the pipeline configuration. This is supplied as input because the configuration
         * may be known statically but the pipeline configuration is known only dynamically; but most of the
         * time we don't actually need to use it.
         * @param nextReceiver the receiver of events after validation has been performed
         * @param failures a list that is populated with any validation errors obtained
         * @return the constructed ContentValidator
         */

        public static ContentValidator makeValidator(ElementDecl decl, StructuredQName elementName, Location locationId,
                                              ValidationContext validationContext,
                                              SchemaType governingType, int validation, PipelineConfiguration pipe,
                                              Receiver nextReceiver, IList<ValidationFailure> failures) {
            // Nillability stays IGNORED unless an element declaration is found, which means an
            // undeclared element validated only by type has no nillability rule applied.
            Configuration config = pipe.getConfiguration();
            Nillability nillability = Nillability.IGNORED;

            ContentValidator validator;
            // Skip validation is used only when there is also no governing type; an xsi:type
            // present under SKIP still leads to validation by type through the branches below.
            if (validation == Validation.SKIP && governingType == null) {
                validator = new SkipValidator(nextReceiver);
            } else if (validation == Validation.BY_TYPE) {
                validator = makeValidatorForType(null, governingType, validationContext, nextReceiver, failures);
                // Every failure path returns null with at least one entry in failures; callers
                // must check the list rather than expect an exception.
                if (failures.Count != 0) {
                    return null;
                }
            } else {
                if (decl == null) {
                    if (governingType != null) {
                        validator = makeValidatorForType(null, governingType, validationContext, nextReceiver, failures);
                        if (failures.Count != 0) {
                            return null;
                        }
                    } else {
                        // Under strict validation an undeclared element with no xsi:type is an
                        // error (cvc-elt.1); the error code depends on whether the pipeline is
                        // running XSLT or XQuery.
                        if (validation == Validation.STRICT) {
                            ValidationFailure ff = new ValidationFailure(
                                    "Cannot validate " + Err.wrap(elementName.getStructuredQName().getEQName(), Err.ELEMENT) + ": no element declaration available");
                            ff.setConstraintReference(1, "cvc-elt", "1");
                            ff.setErrorCode(pipe.isXSLT() ? "XTTE1512" : "XQDY0084");
                            failures.Add(ff);
                            return null;
                        }
                        // In lax mode an undeclared element with no xsi:type is passed to a
                        // LaxValidator, which is given the context and receiver here because the
                        // shared setup below does not set the underlying receiver.
                        validator = new LaxValidator(nextReceiver);
                        validator.setValidationContext(validationContext);
                        validator.setUnderlyingReceiver(nextReceiver);
                    }
                } else {
                    // An abstract declaration can never govern an instance element directly, so
                    // this is rejected before any type is considered.
                    if (decl.isAbstract()) {
                        ValidationFailure f = new ValidationFailure("Invalid element " + Err.wrap(elementName.getDisplayName(), Err.ELEMENT) +
                                ": the element is declared to be abstract");
                        failures.Add(f);
                        return null;
                    }

                    nillability = decl.isNillable() ? Nillability.ALLOWED : Nillability.DISALLOWED;
                    // xs:untypedAtomic as xsi:type is rejected here; makeValidatorForType repeats
                    // the same check for the paths that do not go through this branch.
                    if (governingType != null && governingType.getFingerprint() == StandardNames.XS_UNTYPED_ATOMIC) {
                        ValidationFailure f = new ValidationFailure(
                                "Cannot use xs:untypedAtomic as governing type for validation");
                        failures.Add(f);
                        return null;
                    }

                    SchemaType declaredType = decl.getType();
                    // Conditional type assignment is evaluated only when an attribute inheritor is
                    // available, because the alternative tests are evaluated against a skeleton
                    // element that it builds.
                    if (validationContext.getAttributeInheritor() != null && decl.hasTypeAlternatives()) {
                        try {
                            declaredType = getConditionalType(validationContext, decl);
                        } catch (XPathException e) {
                            ValidationFailure f = new ValidationFailure("Failure during conditional type assignment: " + e.Message);
                            failures.Add(f);
                            return null;
                        }
                    }

                    // The block value combines the declaration's block set with the type's. If the
                    // xsi:type derivation is not allowed, validation stops with cvc-elt.4.3; if it
                    // is allowed, the instance type replaces the declared type.
                    if (declaredType != null && governingType != null) {
                        // both the declared type and the governing (instance) type are supplied. It is only worth
                        // while checking the instance type against the declared type if the usage of the declared
                        // type is restricted in the particular case.
                        int block = decl.getBlock() | declaredType.getBlock();
                        try {
                            config.checkTypeDerivationIsOK(governingType, declaredType, block);
                        } catch (SchemaException se) {
                            ValidationFailure f = new ValidationFailure(
                                    "The xsi:type is not validly derived from the declared type. " + se.Message);
                            f.setConstraintReference(1, "cvc-elt", "4.3");
                            failures.Add(f);
                            return null;
                        }
                        // if ok, use the instance type
                        declaredType = governingType;
                    }

                    // A declaration with no type and no xsi:type is validated as xs:anyType.
                    if (declaredType == null) {
                        if (governingType == null) {
                            validator = new AnyTypeValidator(nextReceiver);
                        } else {
                            validator = makeValidatorForType(decl, governingType, validationContext, nextReceiver, failures);
                            if (failures.Count != 0) {
                                return null;
                            }
                        }
                    } else if (declaredType is UserComplexType && ((ComplexType)declaredType).isAbstract()) {
                        // An abstract declared complex type is acceptable only if an xsi:type
                        // supplies a substitute. That type was already checked for derivation
                        // above, and makeValidatorForType reports it at once if it is itself
                        // abstract.
                        if (governingType == null) {
                            ValidationFailure ff = new ValidationFailure("Cannot validate content against an abstract type");
                            ff.setConstraintReference(1, "cvc-complex-type", "1");
                            failures.Add(ff);
                            return null;
                        } else {
                            // The governing type is nonAbstract, so we're OK
                            // But we allow the validator to discover this problem eagerly ahead of time, so as
                            // to report the error on the startElement() rather than the endElement()
                            validator = makeValidatorForType(decl, governingType, validationContext, nextReceiver, failures);
                            if (failures.Count != 0) {
                                return null;
                            }
                        }
                    } else {
                        // With no usable xsi:type, the declared type, possibly chosen by
                        // conditional assignment, becomes the annotation recorded below.
                        governingType = declaredType;
                        validator = makeValidatorForType(decl, declaredType, validationContext, nextReceiver, failures);
                        if (failures.Count != 0) {
                            return null;
                        }
                    }
                }
            }
            // Initialise the content validator with information about the target element

            validator.setPipelineConfiguration(pipe);
            // This setup runs for every successful path, so makeValidatorForType and the
            // constructors need not set name, context, nillability or declaration. A null
            // governing type is recorded as xs:untyped.
            validator.setContainingElement(elementName.getStructuredQName(), locationId);
            validator.setValidationContext(validationContext);
            validator.setNillability(nillability);
            validator.setElementDeclaration(decl);
            validator.setAnnotation(governingType ?? Untyped.INSTANCE);
            return validator;
        }

        /**
         * Get the alternative schema type for an element based on dynamic evaluation of conditional type
         * assignment rules.
         *
         * @param validationContext the validation context
         * @param decl              the element declaration
         * @return the schema type associated with the first matching type alternative, or the main schema type
         * if none match
         * @throws XPathException if expressions in the type alternatives cannot be evaluated
         */

        private static SchemaType getConditionalType(ValidationContext validationContext, ElementDecl decl) {
            AttributeInheritor attInheritor = validationContext.getAttributeInheritor();
            SchemaType st = decl.getType();
            // One skeleton node is built and shared by every alternative test. Only attributes
            // that the inheritor knows about are visible to those tests.
            NodeInfo initialItem = attInheritor.createSkeletonElementNode();
            Controller controller = validationContext.getController();
            foreach (TypeAlternative alternative in decl.getTypeAlternatives()) {
                XPathExpression test = alternative.getCondition();
                // Alternatives are tried in declaration order and the first match wins. An
                // alternative with no test acts as the default and ends the search; if nothing
                // matches, the declaration's own type is kept.
                if (test == null) {
                    st = alternative.getSchemaType();
                    break;
                } else {

                    XPathDynamicContext context = test.createDynamicContext(controller, initialItem);
                    Assertion.setDocumentsAndCollections(controller.getConfiguration(), context);
                    ValidationParams vp = attInheritor.getPipelineConfiguration().getParseOptions().getValidationParams();
                    ValidationParams.setValidationParams(alternative.getParameters(), vp, context);
                    // A dynamic error in a test is reported only as warning SXWN9047, and that
                    // alternative is treated as not matching, so evaluation moves on to the next
                    // one.
                    try {
                        if (ExpressionTool.effectiveBooleanValue(test.iterate(context))) {
                            st = alternative.getSchemaType();
                            break;
                        }
                    } catch (XPathException e) {
                        PipelineConfiguration pipe = attInheritor.getPipelineConfiguration();
                        XmlProcessingIncident incident = new XmlProcessingIncident(
                                "Dynamic error occurred during evaluation of Conditional Type Alternative test: " + e.Message, "SXWN9047").asWarning();
                        incident.setCause(e);
                        pipe.getErrorReporter().report(incident);
                        continue;
                    }
                }
            }
            return st;
        }

        /**
         * Make a Validator for an element content that uses a particular complex type.
         * @param elementDecl the element declaration (may be null)
         * @param schemaType the complex type. May be a built-in type, which will always be either
         *                   xs:anyType or xs:untyped
         * @param validationContext the context to be used
         * @param nextReceiver the receiver of the validated output
         * @param failures a list which is populated by validation failures encountered constructing this validator.
         * @return the constructed validator
         */

        public static ContentValidator makeValidatorForType(ElementDecl elementDecl, SchemaType schemaType,
                                                     ValidationContext validationContext, Receiver nextReceiver, IList<ValidationFailure> failures) {
            ContentValidator validator;
            // Simple types and complex types with simple content share SimpleContentValidator.
            // xs:anyType is checked before the cast to ComplexType because it is not handled as a
            // user complex type.
            if (schemaType is SimpleType) {
                validator = new SimpleContentValidator(elementDecl, schemaType, nextReceiver);
            } else if (schemaType is AnyType) {
                validator = new AnyTypeValidator(elementDecl, nextReceiver);
            } else {
                if (schemaType.getFingerprint() == StandardNames.XS_UNTYPED_ATOMIC) {
                    ValidationFailure ff = new ValidationFailure("Cannot use xs:untypedAtomic as governing type for validation");
                    failures.Add(ff);
                    return null;
                }
                ComplexType ctype = (ComplexType)schemaType;
                if (ctype.isSimpleContent()) {
                    validator = new SimpleContentValidator(elementDecl, ctype, nextReceiver);
                } else {
                    if (ctype.isAbstract()) {
                        ValidationFailure ff = new ValidationFailure("Cannot validate content against an abstract type");
                        ff.setConstraintReference(1, "cvc-complex-type", "1");
                        failures.Add(ff);
                        return null;
                    }
                    // Empty and all-group content models get their own validators, and only other
                    // complex content needs the compiled form of the type. requireNonNull makes a
                    // missing compiled type fail right away rather than later.
                    if (ctype.isEmptyContent()) {
                        // empty content means that children are not allowed, but character data is. Nillability is allowed.
                        validator = new EmptyContentValidator((UserComplexType)ctype, nextReceiver);
                    } else if (ctype.isAllContent()) {
                        validator = new AllElementValidator((UserComplexType)ctype, nextReceiver);
                    } else {
                        CompiledComplexType cct = validationContext.getSchema().getCompiledComplexType((UserComplexType)ctype);
                        Objects.requireNonNull(cct);
                        validator = new ComplexContentValidator(elementDecl, cct, nextReceiver);
                    }
                }
            }
            return validator;
        }

        /**
         * Notify the end of the document
         */

        public override void endDocument() {
            // Any validity failure collected so far is reported before endDocument is passed on.
            reportIfInvalid();
            nextReceiver.endDocument();
        }

        /**
         * Make the child validator for this element
         * @param decl the element declaration for the child element
         * @param elementName the name of the child element.
         * @param locationId location of the child element in the source
         * @param process defines how to validate the child element
         */

        protected internal void makeChildValidator(ElementDecl decl, StructuredQName elementName, Location locationId, int process) {

            IList<ValidationFailure> failures = new List<ValidationFailure>();
            childValidator = makeValidator(decl,
                                           elementName, locationId,
                                           getValidationContext(), getValidationContext().getXSIType(), process,
                                           getPipelineConfiguration(), getNextReceiver(), failures);

            // One replacement SkipValidator is made when construction fails, so after any failure
            // the content of the element is still passed downstream unvalidated. Each failure is
            // still reported on its own.
            foreach (ValidationFailure f in failures) {
                reportValidationError(f, false, locationId);
                if (childValidator == null) {
                    childValidator = new SkipValidator(getNextReceiver());
                    childValidator.setValidationContext(getValidationContext());
                }
            }

            // The child shares this validator's constraint checker so that identity constraints
            // cover the whole subtree.
            if (childValidator != null) {
                childValidator.setConstraintChecker(getConstraintChecker());
            }
        }


        /**
         * Validate the attributes of the element being validated
         * @param attributes for accessing the elements in the element being validated
         * @param additionalNamespaces other namespaces that the attributes require
         * @return a possibly-corrected set of attributes
         */

        public virtual AttributeMap validateAttributes(AttributeMap attributes, IList<NamespaceBinding> additionalNamespaces) {
            // overridden
            return attributes;
        }

        /**
         * Check that no child elements or text nodes are encountered when the element is marked as xsi:nil
         *
         * @param location Always set to Location.NONE
         */

        protected internal void checkNoChildrenWhenNil(Location location) {
            // Only the flag set from xsi:nil is checked here; whether nil was permitted at all is
            // decided elsewhere.
            if (nilled) {
                reportContentWhenNil("No child elements are allowed when xsi:nil is true", location);
            }
        }

        /**
         * Check that no character content is encountered when the element is marked as xsi:nil
         *
         * @param location the location id of the data
         */

        protected internal void checkNoCharactersWhenNil(Location location) {
            if (nilled) {
                reportContentWhenNil("No character content is allowed when xsi:nil is true", location);
            }
        }

        private void reportContentWhenNil(string message, Location location) {
            ValidationFailure err = new ValidationFailure(message);
            // Both child content and character content under a nilled element violate
            // cvc-elt.3.2.1, and both are reported as recoverable errors.
            err.setConstraintReference(1, "cvc-elt", "3.2.1");
            err.setSchemaType(getSchemaType());
            reportValidationError(err, true, location);
        }

        public enum Nillability {
            IGNORED,
            ALLOWED,
            DISALLOWED
        }
    }

}
