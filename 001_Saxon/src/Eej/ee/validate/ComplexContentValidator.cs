/*
 * Validates the children and text of an element whose type is complex, sitting as a receiver in an
 * event pipeline. Each child's start event drives a transition in a finite state machine compiled
 * from the content model, and a child validator is then chosen to check that child's own content
 * before the event is passed on. Text is passed on in mixed content, buffered when a fixed or
 * default value applies, and rejected in element-only content unless it is whitespace. At the end
 * tag, fixed and default values are checked or supplied, and a non-final state produces an
 * incomplete-content error whose wording comes from supplyReasonForNonMatch. After any failure the
 * validator marks itself locally invalid, and recover handles every later child.
 */
using Saxon.Hej.str;
using System;
using System.Collections.Generic;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.@value;
using Saxon.Ejava.lang;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Eej.ee.schema;
using Saxon.Eej.ee.schema.fsa;

namespace Saxon.Eej.ee.validate {

    /**
     * This ContentValidator is used when the element is declared with a complex type.
     * If the element has element-only content, then this class does two jobs: validating
     * the sequence of child elements against the content model, and passing each child
     * element on to another ContentValidator which validates that child element and
     * its content. If the element has mixed content or simple content, it does one job,
     * validating the character content.
     */
    public class ComplexContentValidator : AttributeValidator {

    /// <summary>
    /// Used both as the annotation passed downstream and as the source of particle information in
    /// error messages.
    /// </summary>
    private Saxon.Eej.ee.schema.UserComplexType type;
    private Saxon.Eej.ee.schema.CompiledComplexType compiledType;
    private bool mixed;
    private Saxon.Hej.str.UnicodeString fixedValue;
    private Saxon.Hej.str.UnicodeString defaultValue;
    /// <summary>
    /// Current position in the content-model automaton; reset to the initial state by
    /// setSchemaType, advanced on each accepted child, and required to be final when the element
    /// ends.
    /// </summary>
    private Saxon.Eej.ee.schema.fsa.State state;
    /// <summary>
    /// True when a space-stripping rule other than the no-elements rule is in force;
    /// whitespace-only text in element-only content is then dropped instead of forwarded.
    /// </summary>
    private bool ignoreIgnorable;
    /// <summary>
    /// Created lazily, and only filled in mixed content when a fixed or default value needs the
    /// element's text for comparison or substitution.
    /// </summary>
    private Saxon.Hej.str.UnicodeBuilder buffer;
    /// <summary>
    /// Set once any child element gets past the fixed-value check; after that, a default value is
    /// never inserted.
    /// </summary>
    private bool foundChildren;
    /// <summary>
    /// Fingerprint of the last child that reached a transition, or -1 before any has; error
    /// messages use -1 to say "first child" or "empty content".
    /// </summary>
    private int previousElement = -1;

    /**
     * Create a ContentValidator that performs validation of an element including
     * validation of attributes
     *
     * @param declaration the declaration of the complex element
     * @param type        the type declaration for the complex element
     * @param next        The next receiver in the pipeline, to which events are written
     */

    public ComplexContentValidator(Saxon.Eej.ee.schema.ElementDecl declaration, Saxon.Eej.ee.schema.CompiledComplexType type, Receiver next)
        : base(next) {
        // The schema type is installed first because it also resets the state and attribute group;
        // a null declaration leaves both fixed and default values null.
        setSchemaType(type);
        if (declaration != null) {
            defaultValue = declaration.getDefaultValueLexicalForm();
            AtomicSequence fixedVal = declaration.getFixedValue();
            if (fixedVal != null) {
                // The fixed value is kept as a string, so the end-tag check is a plain string
                // comparison with the buffered text.
                fixedValue = fixedVal.getUnicodeStringValue();
            }
        }
    }

    /**
     * Set the Configuration and PipelineConfiguration
     *
     * @param pipe the pipeline configuration
     */

    public override void setPipelineConfiguration(PipelineConfiguration pipe) {
        base.setPipelineConfiguration(pipe);
        // ignoreIgnorable is only computed here, so the pipeline configuration must be set before
        // any character event arrives.
        ignoreIgnorable = getConfiguration().getParseOptions().getSpaceStrippingRule() != NoElementsSpaceStrippingRule.INSTANCE;
    }

    /**
     * Set the schema type
     * @param compiledType the schema type
     */
    public void setSchemaType(Saxon.Eej.ee.schema.CompiledComplexType compiledType) {
        this.compiledType = compiledType;
        this.type = compiledType.getType();
        mixed = type.isMixedContent();
        // Calling this again restarts content validation from the initial state of the new type.
        state = compiledType.getInitialState();
        setAnnotation(type);
        setAttributeGroup(type.getCombinedAttributeGroup());
    }

    /**
     * Get the simple or complex type initialized by this validator
     * @return the simple or complex type
     */

    public override SchemaType getSchemaType() {
        return type;
    }

    /**
     * Start of an element
     */

    public override void startElement(NodeName elemName, SchemaType elemType,
                                AttributeMap attributes, NamespaceMap namespaces,
                                Location location, int properties) {

        // Once the element is locally invalid, every later child skips the automaton and goes
        // straight to recover.
        if (locallyInvalid) {
            recover(elemName, attributes, namespaces, location, properties);
            return;
        }

        // A fixed value forbids child elements entirely, so the first child is an error whatever
        // the content model says.
        if (fixedValue != null) {
            ValidationFailure failure = new ValidationFailure(
                    "Element " + Err.wrap(elemName.getDisplayName(), Err.ELEMENT) +
                            " cannot appear here, because the containing " + getContainingElementName() + " element has fixed content");
            failure.setConstraintReference(1, "cvc-elt", "5.2.2.1");
            failure.setSchemaType(type);
            reportValidationError(failure, true, location);
            locallyInvalid = true;
            recover(elemName, attributes, namespaces, location, properties);
            return;
        }

        foundChildren = true;

        // The name pool fingerprint is the key used to look up transitions out of the current
        // state.
        int elemCode = elemName.obtainFingerprint(getNamePool());
        Edge edge = state.getTransition(elemCode, type, getValidationContext().getSchema());
        // With no edge, an open content wildcard may still accept the element: in interleave mode
        // anywhere, leaving the state unchanged; in suffix mode only once the state is final,
        // after which the state becomes SuffixState.
        if (edge == null) {
            FiniteStateMachine fsa = compiledType.getFiniteStateMachine();
            Wildcard openContentWildcard = fsa.getOpenContentWildcard();
            if (openContentWildcard != null &&
                    openContentWildcard.matches(elemName, true, getValidationContext().getSchema(), type)) {
                if (fsa.isOpenContentInterleaved()) {
                    // The lax child validator is assigned before forwarding so the
                    // wildcard-matched child's own content is checked laxly.
                    childValidator = new LaxValidator(getNextReceiver());
                    elemType = processWildcardTerm(openContentWildcard, elemName, location);
                    base.startElement(elemName, elemType, attributes, namespaces, location, properties);
                    return;
                } else if (state.isFinalState()) {
                    state = SuffixState.getInstance();
                    childValidator = new LaxValidator(getNextReceiver());
                    elemType = processWildcardTerm(openContentWildcard, elemName, location);
                    base.startElement(elemName, elemType, attributes, namespaces, location, properties);
                    return;
                }
            }

            // Neither the content model nor open content accepts the element, so the detailed
            // reason is built and recovery takes over.
            ValidationFailure failure = new ValidationFailure(
                supplyReasonForNonMatch(elemName, getValidationContext().getSchema()));
            failure.setConstraintReference(1, "cvc-complex-type", "2.4");
            failure.setSchemaType(type);
            reportValidationError(failure, true, location);
            locallyInvalid = true;
            recover(elemName, attributes, namespaces, location, properties);
            return;
        }

        try {
            // previousElement is recorded before the transition is attempted, so it names this
            // element even when the transition throws.
            previousElement = elemCode;
            // A transition can fail with a ValidationException; that case is handled like a
            // non-match: the failure is reported, the element becomes locally invalid and the
            // child is recovered.
            state = edge.makeTransition(state);
        } catch (ValidationException ve) {
            string message = ve.Message;
            if (getContainingElement() != null) {
                message = "In content of " + getContainingElementName() + ": " + message;
            }
            ValidationFailure failure = ve.getValidationFailure();
            failure.setSchemaType(type);
            reportValidationError(failure, true, location);
            locallyInvalid = true;
            recover(elemName, attributes, namespaces, location, properties);
            return;
        }

        // The edge's term is either an element declaration or a wildcard; the cast in the else
        // branch relies on that.
        Term term = edge.getTerm();
        if (term is ElementDecl) {
            ElementDecl decl = (ElementDecl)term;
            // The child validator built for the matched declaration supplies the type annotation
            // that is sent downstream with the start event.
            makeChildValidator(decl, elemName.getStructuredQName(), location, 0);
            this.childValidator.setContainingElement(decl.getComponentName(), location);
            elemType = this.childValidator.getAnnotation();

        } else {
            Wildcard wildcard = (Wildcard)term;
            elemType = processWildcardTerm(wildcard, elemName, location);
            // Falls back to a lax validator only when no child validator has been set by this
            // point.
            if (this.childValidator == null) {
                this.childValidator = new LaxValidator(getNextReceiver());
            }
        }
        base.startElement(elemName, elemType, attributes,namespaces, location, properties);
    }

    /// <summary>
    /// Builds the text of a content-model error; a null nodeName means the end tag was reached in a
    /// non-final state. Suggestions are found by probing the edges leaving the current state.
    /// </summary>
    private string supplyReasonForNonMatch(NodeName nodeName, PreparedSchema schema) {
        // At end of content there is no element, so fp is -1 and never matches previousElement.
        int fp = nodeName == null ? -1 : nodeName.obtainFingerprint(getNamePool());
        StringBuilder message = new StringBuilder(64);


        if (getContainingElement() != null) {
            message.append("In content of ").append(getContainingElementName()).append(": ");
        }
        bool done = false;

        // Is there a transition that matches (a substitution of) this element?
        if (nodeName == null) {
            // No child was ever accepted, so the type simply requires content.
            if (previousElement == -1) {
                message.append("Empty content is not allowed. ");
            } else {
                message.append("The content is incomplete. ");
                try {
                    StructuredQName next = null;
                    HashSet<StructuredQName> expecteds = new HashSet<StructuredQName>();
                    // Collects element names whose transition leads straight to a final state.
                    // Example: for model (a, b) after a, the edge for b reaches the final state,
                    // giving "It would be valid if followed by b".
                    foreach (Edge ee in state.getEdges()) {
                        if (ee.getParticle() is ElementParticle) {
                            StructuredQName tt = ee.getParticle().getTargetComponentName();
                            int fing = ((ElementParticle)ee.getParticle()).getDeclaration().getFingerprint();
                            if (state.getTransition(fing, type, getValidationContext().getSchema()).getTargetState().isFinalState()) {
                                expecteds.Add(tt);
                                if (next == null) {
                                    next = tt;
                                }
                            }
                        }
                    }
                    // One candidate is named; more than five give only the first found as an
                    // example; two to five are all listed.
                    if (expecteds.Count != 0) {
                        if (expecteds.Count == 1) {
                            message.append("It would be valid if followed by ").append(Err.wrap(next.getEQName(), Err.ELEMENT)).append(". ");
                        } else if (expecteds.Count > 5) {

                            message.append("It would be valid if followed by another element, for example ").append(Err.wrap(next.getEQName(), Err.ELEMENT)).append(". ");
                        } else {
                            message.append("It would be valid if followed by one of: ");
                            bool first = true;
                            foreach (StructuredQName expected in expecteds) {
                                if (!first) {
                                    message.append(", ");
                                }
                                message.append(Err.wrap(expected.getEQName(), Err.ELEMENT));
                                first = false;
                            }
                            message.append(". ");

                        }
                        done = true;
                    }
                } catch (MissingComponentException) {
                    // no action
                }
            }
        } else if (state is SuffixState) {
            // After a suffix open content element, named children are no longer accepted, so the
            // message says so without further suggestions.
            message.append("The content model does not allow element ").append(Err.wrap(nodeName.getStructuredQName().getDisplayName(), Err.ELEMENT)).append(" to appear after an element that matches the suffix open content wildcard. ");
            done = true;

        } else {
            message.append("The content model does not allow element ");
            message.append(Err.wrap(nodeName.getStructuredQName().getDisplayName(), Err.ELEMENT));
            if (previousElement == -1) {
                message.append(" to appear as the first child. ");
            } else if (previousElement == fp) {
                try {
                    if (Cardinality.allowsMany(type.getElementParticleCardinality(fp, schema, false))) {
                        message.append(" to appear this many times. ");
                    } else {
                        // Not really correct: the next ElementWildcard might match
                        message.append(" to appear more than once. ");
                    }
                } catch (MissingComponentException) {
                    // When a component cannot be resolved, the cardinality is unknown and the
                    // plainer wording is used.
                    message.append(" to appear more than once. ");
                }
                done = true;
            } else {
                message.append(" to appear immediately after element ");
                message.append(Err.wrap(getNamePool().getDisplayName(previousElement), Err.ELEMENT));
                message.append(". ");
            }

            // if there are some possible next elements that would be allowed here, say what they are
            try {
                // Runs only if the element occurs somewhere in the content model. It looks for
                // elements that, taken now, lead to a state accepting this one. Example: model (a,
                // b, c), after a, c arrives: the b edge leads to a state accepting c, so "It must
                // be preceded by b".
                if (!done && type.getElementParticleType(fp, schema, false) != null) {
                    StructuredQName next = null;
                    HashSet<StructuredQName> expecteds = new HashSet<StructuredQName>();
                    foreach (Edge e in state.getEdges()) {
                        if (e.getParticle() is ElementParticle) {
                            StructuredQName t = e.getParticle().getTargetComponentName();
                            int fing = ((ElementParticle)e.getParticle()).getDeclaration().getFingerprint();
                            State t2 = state.getTransition(fing, type, schema).getTargetState();
                            if (t2.getTransition(fp, type, schema) != null) {
                                expecteds.Add(t);
                                if (next == null) {
                                    next = t;
                                }
                            }
                        }
                    }
                    if (expecteds.Count != 0) {
                        if (expecteds.Count == 1) {
                            message.append("It must be preceded by ").append(Err.wrap(next.getEQName(), Err.ELEMENT)).append(". ");
                        } else if (expecteds.Count > 5) {

                            message.append("It must be preceded by another element, for example ").append(Err.wrap(next.getEQName(), Err.ELEMENT)).append(". ");
                        } else {
                            message.append("It must be preceded by one of: ");
                            bool first = true;
                            foreach (StructuredQName expected in expecteds) {
                                if (!first) {
                                    message.append(", ");
                                }
                                // Names in the same namespace as the offending element are shown
                                // by local part only, to keep the list short.
                                if (expected.hasURI(nodeName.getNamespaceUri())) {
                                    message.append(Err.wrap(expected.getLocalPart(), Err.ELEMENT));
                                } else {
                                    message.append(Err.wrap(expected.getEQName(), Err.ELEMENT));
                                }
                                first = false;
                            }
                            message.append(". ");

                        }
                        done = true;
                    }
                }
            } catch (MissingComponentException) {
                // no action
            }

            // check if the name exists at a different namespace
            if (!done) {
                // Catches a right local name in the wrong namespace, reporting both namespaces for
                // the first matching edge.
                string local = nodeName.getLocalPart();
                NamespaceUri uri = nodeName.getNamespaceUri();
                foreach (Edge e in state.getEdges()) {
                    if (e.getParticle() is ElementParticle && ((ElementParticle)e.getParticle()).getName().Equals(local)) {
                        NamespaceUri elementParticleNamespaceURI = ((ElementParticle)e.getParticle()).getNamespaceURI();
                        message.append("The element is in ").
                                append(!uri.isEmpty() ? "namespace " + uri : "no namespace").
                                append(" but it should be in ").
                                append(!elementParticleNamespaceURI.isEmpty() ? "namespace " + elementParticleNamespaceURI : "no namespace").
                                append(". ");
                        done = true;
                        break;
                    }
                }
            }

            // use any openContent wildcard on xs:sequence but not xs:all
            if (!done) {
                // Gives the open content wildcard's own reason for rejecting the element, if it
                // supplies one.
                Wildcard ocw = type.getOpenContentWildcard();
                if (ocw != null) {
                    string reason = ocw.reasonForNonMatch(nodeName, true, schema, type);
                    if (reason != null) {
                        message.append("It does not match the open content wildcard: ");
                        message.append(reason);
                    }
                }
            }

        }

        // General fallback: lists the element names and wildcards that the current state would
        // accept.
        if (!done) {
            // Now see what alternatives are available.
            ISet<string> names = new HashSet<string>();
            StructuredQName name1 = null;
            ISet<NamespaceUri> namespaces = new HashSet<NamespaceUri>();
            NamespaceUri namespace1 = null;
            foreach (Edge edge in state.getEdges()) {
                if (edge.getParticle() is ElementParticle) {
                    name1 = edge.getParticle().getTargetComponentName();
                    names.Add(((ElementParticle)edge.getParticle()).getDisplayName());
                    namespace1 = ((ElementParticle)edge.getParticle()).getNamespaceURI();
                    namespaces.Add(namespace1);
                }
            }
            ISet<Wildcard> wildcards = new HashSet<Wildcard>();
            foreach (Edge edge in state.getEdges()) {
                if (edge.getParticle() is ElementWildcard) {
                    wildcards.Add(((ElementWildcard)edge.getParticle()).getWildcard());
                }
            }

            // No outgoing element or wildcard edges: with no child yet the type has no valid
            // instances; otherwise the content is already complete.
            if (names.Count == 0 && wildcards.Count == 0) {
                if (previousElement == -1) {
                    message.append("In fact, nothing is allowed: the type has no valid instances. ");
                } else {
                    message.append("No further elements are allowed at this point. ");
                }
            } else {
                if (names.Count != 0) {
                    if (names.Count == 1) {
                        message.append("Expected ");
                        message.append(Err.wrap(name1.getEQName(), Err.ELEMENT));
                        // A final state means ending the element here is also valid, hence " or
                        // nothing".
                        if (state.isFinalState()) {
                            message.append(" or nothing");
                        }
                        message.append(". ");
                    } else {
                        // When every candidate shares one namespace, it is stated once and
                        // prefixes are stripped from each name.
                        bool sameNS = namespaces.Count == 1;
                        // The exception message lists all allowed names, until we reach ten names,
                        // when the output is truncated.
                        message.append("The following elements would be valid here");
                        if (sameNS) {
                            message.append(", all in ").append(!namespace1.isEmpty() ? "namespace " + namespace1 : "no namespace");
                        }
                        message.append(": ");
                        int count = 0;
                        foreach (string expected in names) {
                            // At most ten names are listed. Example: with 13 names, ten are
                            // written and then ", and 3 others".
                            if (count >= 10) {
                                message.append(", and ").append(names.Count - 10).append(" others");
                                break;
                            }
                            if (count++ > 0) {
                                message.append(", ");
                            }
                            if (sameNS) {
                                int pos = 0;
                                // Finds the first colon; the text after it is used, or the whole
                                // name if there is none. Example: "p:item" becomes "item".
                                while (pos < expected.Length && expected[pos] != ':') {
                                    pos++;
                                }
                                if (pos == expected.Length) {
                                    // unprefixed name
                                    message.append(expected);
                                } else {
                                    message.append(expected.Substring(pos + 1));
                                }
                            } else {
                                message.append(expected);
                            }
                        }
                        if (state.isFinalState()) {
                            message.append(" (or nothing)");
                        }
                        message.append(". ");
                    }
                }
                // At end of content, wildcards are mentioned only generically rather than listing
                // what they would match.
                if (nodeName == null) {
                    // code used to say "one of: ", but this leads to false suggestions, e.g. the model
                    // (a|x)*c
                    if (wildcards.Count != 0) {
                        if (names.Count != 0) {
                            message.append("Alternatively, an element that matches ");
                        } else {
                            message.append("Expected an element that matches ");
                        }
                        // "the" for a single wildcard, "an" when there are several.
                        message.append(wildcards.Count == 1 ? "the" : "an");
                        message.append(" <xs:any> wildcard. ");
                    }
                } else if (wildcards.Count == 1) {
                    // With exactly one wildcard, its own explanation of the mismatch is appended.
                    foreach (Wildcard wildcard in wildcards) {
                        message.append("There is an <xs:any> wildcard, but it does not match: ");
                        message.append(wildcard.reasonForNonMatch(nodeName, true, schema, type));
                    }
                } else if (wildcards.Count > 1) {
                    message.append("There are several <xs:any> wildcards, but none of them match. ");
                }
            }
        }


        return message.ToString();
    }

    /// <summary>
    /// Handles a child after this element has become invalid. It uses the type the context
    /// determines for that name, unless that type is an abstract complex type.
    /// </summary>
    private void recover(NodeName elemName, AttributeMap attributes, NamespaceMap namespaces, Location locationId, int properties) {
        childValidator = null;
        SchemaType actualType = compiledType.getContextDeterminedTypeForElement(elemName.getStructuredQName());
        if (actualType != null) {
            if (!actualType.isComplexType() || !((ComplexType)actualType).isAbstract()) {
                // Problems raised while building the child validator are collected here and
                // reported one by one, rather than stopping recovery.
                IList<ValidationFailure> errorList = new List<ValidationFailure>(1);
                childValidator = ContentValidator.makeValidator(null,
                                                       elemName.getStructuredQName(),
                                                       locationId,
                                                       getValidationContext(),
                                                       actualType, 8, getPipelineConfiguration(), nextReceiver, errorList);
                foreach (ValidationFailure failure1 in errorList) {
                    reportValidationError(failure1, false, locationId);
                }
            }
        }
        // No usable context-determined type, so the child is annotated with xs:anyType and
        // validated by an AnyTypeValidator.
        if (childValidator == null) {
            actualType = AnyType.INSTANCE;
            childValidator = new AnyTypeValidator(nextReceiver);
        }
        // The start event goes straight to nextReceiver instead of through base.startElement.
        nextReceiver.startElement(elemName, actualType, attributes, namespaces, locationId, properties);
    }

    /// <summary>
    /// Returns the validator chosen for the current child, whether built by startElement or by
    /// recover.
    /// </summary>
    protected internal override ContentValidator getChildValidator() {
        return childValidator;
    }

    /**
     * Handle a character event
     */

    public override void characters(UnicodeString chars, Location locationId, int properties) {
        // Text is checked against an xsi:nil element before any content-type handling.
        checkNoCharactersWhenNil(locationId);
        // Mixed content always forwards text; it is buffered only when a fixed or default value
        // will need it at the end tag.
        if (mixed) {
            if (fixedValue != null || defaultValue != null) {
                if (buffer == null) {
                    buffer = new UnicodeBuilder();
                }
                buffer.accept(chars);
            }
            nextReceiver.characters(chars, locationId, properties);
            return;
        }

        // In element-only content, whitespace is forwarded unless stripping is active, in which
        // case it is silently dropped.
        if (Whitespace.isAllWhite(chars)) {
            if (!ignoreIgnorable) {
                nextReceiver.characters(chars, locationId, properties);
                return;
            }
        } else {
            // Non-whitespace text in element-only content is reported and not forwarded.
            ValidationFailure failure = new ValidationFailure("The content model for " + getContainingElementName() + " does not allow character content");
            failure.setSchemaType(type);
            failure.setConstraintReference(1, "cvc-complex-type", "2.3");
            reportValidationError(failure, true, locationId);
        }
    }

    /**
     * Handle the end of an element
     */

    public override void endElement() {
        // Fixed value checks run before default handling and before the final-state check.
        if (fixedValue != null) {
            // A nilled element with a fixed value is an error; returning here skips the default
            // and final-state checks, but the end tag is still forwarded.
            if (isNilled()) {
                ValidationFailure failure = new ValidationFailure("The " + getContainingElementName() + " has a fixed value so it must not be nil");
                failure.setConstraintReference(1, "cvc-elt", "3.2.2");
                failure.setSchemaType(type);
                reportValidationError(failure, true, getContainingElementLocationId());
                nextReceiver.endElement();
                return;
            }

            // Empty text is replaced by the fixed value, sent through characters so it goes down
            // the same path as real text.
            if (buffer == null || buffer.isEmpty()) {
                // there are no character events reported to this receiver, so supply one
                characters(fixedValue, Loc.NONE, 0);
            } else if (!buffer.toUnicodeString().Equals(fixedValue)) {
                ValidationFailure failure = new ValidationFailure("The content of " + getContainingElementName() +
                        " differs from the fixed value defined in the schema. Fixed value is " +
                        Err.wrap(fixedValue, Err.VALUE) + ", actual value is " + Err.wrap(buffer.ToString(), Err.VALUE));
                failure.setSchemaType(type);
                failure.setConstraintReference(1, "cvc-elt", "5.2.2.2");
                reportValidationError(failure, true, getContainingElementLocationId());
            }

        }
        // A default applies only when the element is not nilled and there were no child elements and
        // no text; once a child has been seen, empty text does not bring in the default.
        if (defaultValue != null && !foundChildren && !isNilled()) {
            if (buffer == null || buffer.isEmpty()) {
                // there are no character events reported to this receiver, so supply one
                characters(defaultValue, Loc.NONE, 0);
            }
        }
        if (!state.isFinalState()) {
            // Since this is called from the end() function, it used to be wrong to report the same error twice
            // (once for the end tag, and once for the start tag when it's discovered that there's no match for the element);
            // the second error used to be promoted to a warning to avoid reporting it twice.
            // As from 9.6, the end() function passes control to whatever validation was in operation for the remainder of the
            // containing element, so no such mistake occurs.
            if (!isNilled() && !locallyInvalid) {
                // Passing null asks supplyReasonForNonMatch for the incomplete-content wording,
                // suggesting elements that would finish the model.
                ValidationFailure failure = new ValidationFailure(supplyReasonForNonMatch(null, getValidationContext().getSchema()));
                failure.setSchemaType(type);
                failure.setConstraintReference(1, "cvc-complex-type", "2.4");
                reportValidationError(failure, true, getContainingElementLocationId());
            }
        }
        // The end tag is forwarded in every path, including after errors.
        nextReceiver.endElement();
    }
}

}
