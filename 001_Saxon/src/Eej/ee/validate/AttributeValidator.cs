/*
 * Validates an element's attributes against the attribute uses and attribute wildcard of a complex
 * type, as a receiver in a validation pipeline. setAttributeGroup loads the declared uses, a
 * fingerprint-to-slot map and the wildcard, and validateAttributes then checks each received
 * attribute, annotates it with its declared type and adds schema default or fixed values for
 * declared attributes that are absent. The found array and the ID counter are per-element state
 * reused across calls: validateAttributes clears the first itself, and startElement resets the
 * second. The last input map, its result and its namespace bindings are cached, so the same map
 * passed again is not revalidated. processWildcardTerm chooses the child validator for an element
 * matched by an element wildcard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Saxon.Ejava.util;
using Saxon.Eej.ee.schema;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.z;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.value;
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Impl.Helpers;

using AttributeMap = Saxon.Hej.om.AttributeMap;
using NamespaceMap = Saxon.Hej.om.NamespaceMap;
using NodeName = Saxon.Hej.om.NodeName;
using UnicodeString = Saxon.Hej.str.UnicodeString;
using Saxon.Hej.expr.parser;
using Saxon.Hej.tree;

namespace Saxon.Eej.ee.validate
{
    /**
     * AttributeValidator verifies that the attributes of a given element are as defined in
     * a supplied complex type.
     */
    public abstract class AttributeValidator : ContentValidator
    {
        /// <summary>
        /// Keyed by name fingerprint; validateAttributes looks received attributes up here and
        /// iterates its keys to find declared attributes that are absent.
        /// </summary>
        private IntHashMap<AttributeUse> declaredAttributes;  // null if there are no declared attributes
        /// <summary>
        /// Maps a fingerprint to its slot in found; a result equal to getDefaultValue() means the
        /// name has no slot.
        /// </summary>
        private IntToIntMap attributeCounterMap; // null if there are no declared attributes
        /// <summary>
        /// One flag per slot of attributeCounterMap, set when that attribute is seen; cleared at
        /// the start of each validateAttributes call because the array is reused.
        /// </summary>
        private bool[] found;      // to remember which attribute uses have appeared. Not thread-safe.
        private AttributeWildcard attributeWildcard;
        /// <summary>
        /// Number of ID-typed attributes seen on the current element; startElement resets it to
        /// zero.
        /// </summary>
        private int idAttributes;
        internal SimpleType latestAttributeType;
        /// <summary>
        /// Cache of the last input map and the map built from it, used to skip revalidation when
        /// the same input map object arrives again.
        /// </summary>
        private AttributeMap previousAttributeMap, previousValidatedAttributes;
        /// <summary>
        /// The list of extra namespace bindings passed to the cached call, replayed into the
        /// caller's list on a cache hit.
        /// </summary>
        private IList<NamespaceBinding> previousNamespaceBindings;

        /**
         * Create an XML Validator
         *
         * @param next The next receiver in the output pipeline
         */

        public AttributeValidator(Receiver next) : base(next)
        {
        }

        /// <summary>
        /// Must run before validateAttributes for a type that declares attributes; with a null
        /// group every field stays null, and validateAttributes then treats each non-xsi attribute
        /// as not allowed.
        /// </summary>
        public void setAttributeGroup(AttributeGroupDecl attributeGroup)
        {
            if (attributeGroup != null)
            {
                attributeWildcard = attributeGroup.getAttributeWildcard();
                declaredAttributes = attributeGroup.getDeclaredAttributes();
                attributeCounterMap = attributeGroup.getCounterMap();
                // Sized from the counter map, not from declaredAttributes, because slots are
                // indexed by the counter map's values.
                found = new bool[attributeCounterMap.size()];
            }
        }

        /**
         * Validate the attributes of an element against an attribute group
         *
         * @param in                 the received attributes
         * @param additionalNamespaces any new namespaces to be added
         * @return the attributes it received, as modified by the validation process
         * @throws XPathException if attribute validation fails
         */
        public override AttributeMap validateAttributes(AttributeMap @in, IList<NamespaceBinding> additionalNamespaces)
        {

            // Reference comparison on the input map: a hit returns the previous output and replays
            // the earlier namespace bindings without checking anything again.
            if (@in == previousAttributeMap)
            {
                ListUtils.AddAll(additionalNamespaces, previousNamespaceBindings);
                return previousValidatedAttributes;
            }

            PipelineConfiguration pipe = getPipelineConfiguration();
            AttributeMap out1 = EmptyAttributeMap.INSTANCE;
            if (found != null)
            {
                // Clearing is needed because the flags from the previous element would otherwise
                // mark attributes as present and suppress both missing-attribute errors and
                // defaults.
                Array.Clear(found, 0, found.Length);
            }

            foreach (AttributeInfo att in @in)
            {
                NodeName nc = att.getNodeName();
                String value = att.getValue();
                Location locationId = att.getLocation();
                SimpleType actualType = att.getType();
                int props = att.getProperties();
                // The fingerprint is the key used by declaredAttributes, attributeCounterMap and
                // the StandardNames constants below.
                int nameCode = att.getNodeName().obtainFingerprint(getNamePool());
                // xsi:nil is checked here and again below; this step only decides nillability,
                // while the branch below only decides whether the attribute itself is permitted.
                if (nameCode == StandardNames.XSI_NIL)
                {
                    if (getNillability() == Nillability.DISALLOWED)
                    {
                        reportNotNillable(nc, locationId);
                    }
                    String trimmed = Whitespace.trim(value);
                    // Only the trimmed lexical forms "true" and "1" set nilled; for example " true
                    // " sets it, while "false", "0" or any other string leaves it unchanged, and
                    // nothing is set on a non-nillable element.
                    if (getNillability() != Nillability.DISALLOWED && (trimmed.Equals("true") || trimmed.Equals("1")))
                    {
                        nilled = true;
                    }
                }

                SimpleType attributeType = actualType;
                // Without declared attributes use is null, so every attribute takes the undeclared
                // branch.
                AttributeUse use = declaredAttributes?.get(nameCode);
                AttributeDecl decl = null;
                // A prohibited use is handled exactly like an undeclared name, so a matching
                // wildcard can still accept it.
                if (use != null && !use.isProhibited())
                {
                    decl = (AttributeDecl)use.getTarget();
                    int pos = attributeCounterMap.get(nameCode);
                    // An attribute with a use but no slot is still validated but never marked as
                    // found.
                    if (pos != attributeCounterMap.getDefaultValue())
                    {
                        found[pos] = true;
                    }
                }
                else
                {
                    // The four xsi attributes listed below are accepted on any element without a
                    // declaration; decl stays null, so they keep the type they arrived with.
                    bool allowed = false;
                    if (nc.getNamespaceUri().Equals(NamespaceUri.SCHEMA_INSTANCE))
                    {
                        if (nameCode == StandardNames.XSI_SCHEMA_LOCATION ||
                                nameCode == StandardNames.XSI_NO_NAMESPACE_SCHEMA_LOCATION ||
                                nameCode == StandardNames.XSI_TYPE ||
                                nameCode == StandardNames.XSI_NIL)
                        {
                            allowed = true;
                        }
                    }

                    if (!allowed)
                    {
                        if (attributeWildcard != null)
                        {
                            PreparedSchema schema = getValidationContext().getSchema();
                            // A non-matching name is reported but processing continues, so a lax
                            // or strict wildcard may still look up a global declaration for it.
                            if (!attributeWildcard.getWildcard().matches(nc, false, schema, null))
                            {
                                attributeDoesNotMatchWildcard(nc, schema, locationId);
                            }

                            String processContents = attributeWildcard.getWildcard().getProcessContents();
                            if (!processContents.Equals("skip"))
                            {
                                StructuredQName name = nc.getStructuredQName();
                                // Under "lax" or "strict" a global attribute declaration is looked
                                // up; if one exists the value is validated against it below as if
                                // declared locally.
                                decl = (AttributeDecl)getValidationContext().getSchema().getAttributeDecl(name);
                                if (decl == null)
                                {
                                    // Only "strict" treats a missing global declaration as an
                                    // error; "lax" leaves decl null, so the attribute passes
                                    // unvalidated with its incoming type.
                                    if (processContents.Equals("strict"))
                                    {
                                        noAttributeDeclarationAvailable(nc, locationId);
                                    }

                                    // else treat like "skip"
                                }
                            }
                        }
                        else
                        {
                            attributeIsNotAllowed(nc, locationId);
                        }
                    }
                }

                if (decl != null)
                {
                    SimpleType type = decl.getSimpleType();
                    // Recorded before the value is validated, so getMostRecentAttributeType
                    // reports this type even when validation of the value fails.
                    latestAttributeType = type;
                    if (type.getBuiltInBaseType().getFingerprint() == StandardNames.XS_ID)
                    {
                        idAttributes++;
                        // Reported only when the count reaches exactly 2 and only under XSD 1.0,
                        // so a third ID attribute does not produce a second error.
                        if (idAttributes == 2 && getConfiguration().getXsdVersion() == Configuration.XSD10)
                        {
                            multipleIdAttributes(nc, locationId);
                        }
                    }

                    ConversionRules rules = getValidationContext();

                    // Both tests must hold, so only the built-in xs:NOTATION itself is rejected; a
                    // user type derived from it passes here and is validated normally.
                    if (type.getBuiltInBaseType().getFingerprint() == StandardNames.XS_NOTATION &&
                            type.getFingerprint() == StandardNames.XS_NOTATION)
                    {
                        notationIsAbstract(locationId);
                    }
                    // The value is checked with the element's in-scope namespace resolver, which
                    // namespace-sensitive types such as QName need.
                    ValidationFailure err = type.validateContent(StringView.of(value).tidy(), getNamespaceResolver(), rules);
                    if (err != null)
                    {
                        err.setConstraintReference(2, "cvc-complex-type", "3");

                        Location attributeLocation = makeAttributeLocation(nc, locationId);
                        // On failure the annotation stays the incoming type and the unchanged
                        // value is still added to the output.
                        reportValidationError(err, false, attributeLocation);
                    }
                    else
                    {
                        if (type is UserAtomicType)
                        {
                            // Replaces the value with the type's shared instance, so equal values
                            // of a user atomic type share one string.
                            value = ((UserAtomicType)type).getSharedInstance(value);
                        }

                        attributeType = type;
                        bool isValid = true;
                        // Both the use's and the declaration's fixed constraints apply; isValid
                        // becomes false if either one fails, and a single mismatch error is
                        // raised.
                        if (use != null && use.getFixedValueConstraint() != null)
                        {
                            isValid = (use.getFixedValueConstraint().testFixedValue(getConfiguration(), StringView.of(value).tidy(), type, getNamespaceResolver()));
                        }

                        if (decl.getFixedValueConstraint() != null)
                        {
                            isValid = isValid && (decl.getFixedValueConstraint().testFixedValue(getConfiguration(), StringView.of(value).tidy(), type, getNamespaceResolver()));
                        }

                        if (!isValid)
                        {
                            mismatchWithFixedValue(nc, value, locationId, use, decl);
                        }
                    }

                }

                // When an attribute use exists, its inheritable setting decides; the declaration's
                // setting is used only when there is no use, as for wildcard-matched attributes.
                if ((use != null && use.isInheritable()) ||
                        (use == null && decl != null && decl.isInheritable()))
                {
                    getAttributeInheritor().notifyInheritableAttribute(nc, value, locationId, props);
                }

                // Every received attribute goes into the output, including ones that failed
                // validation, with either the declared type or its original type as annotation.
                out1 = out1.put(new AttributeInfo(nc, attributeType, value, locationId, props));
            }


            // now add fixed/default values supplied in the schema

            if (declaredAttributes != null)
            {

                // Runs after all received attributes, so found reflects the whole element when
                // deciding which declared attributes are missing.
                IntIterator allAttributes = declaredAttributes.keyIterator();
                while (allAttributes.hasNext())
                {
                    int nameCode = allAttributes.next();
                    int pos = attributeCounterMap.get(nameCode);
                    if (!found[pos])
                    {
                        AttributeUse use = declaredAttributes.get(nameCode);
                        // A required missing attribute is reported against the element, not an
                        // attribute, and gets no default value.
                        if (use.isRequired())
                        {
                            String s = use.getTargetComponentName().getEQName();
                            ValidationFailure err = new ValidationFailure("Required attribute " + Err.wrap(s, Err.ATTRIBUTE) + " is missing on " + getContainingElementName());
                            err.setConstraintReference(1, "cvc-complex-type", "4");
                            err.setSchemaType(getSchemaType());
                            reportValidationError(err, true, getContainingElementLocationId());

                        }
                        else
                        {
                            // Defaults and fixed values are added only when the parse options ask
                            // for attribute defaults to be expanded; otherwise a missing optional
                            // attribute is left absent.
                            if (pipe.getParseOptions().isExpandAttributeDefaults())
                            {
                                // then validate the fixed/default value
                                UnicodeString value = use.getUnderlyingDefaultValue();
                                // A default value takes precedence; the fixed value is used only
                                // when there is no default, and if neither exists nothing is
                                // added.
                                if (value == null)
                                {
                                    AtomicSequence fixVal = use.getUnderlyingFixedValue();
                                    value = fixVal == null ? null : fixVal.getUnicodeStringValue();
                                }

                                if (value != null)
                                {
                                    // A namespace-sensitive default is checked against the
                                    // namespace context of this element, since a QName default can
                                    // be valid in the schema yet unresolvable here.
                                    if (use.getAttributeDeclaration().getSimpleType().isNamespaceSensitive())
                                    {
                                        checkNamespaceSensitiveDefaultValue(use, value);
                                    }

                                    // add fixed or default value to tree

                                    NamePool namePool = getNamePool();
                                    NamespaceUri @namespace = use.getTargetComponentName().getNamespaceUri();
                                    String prefix = null;
                                    if (@namespace.isEmpty())
                                    {
                                        // no prefix
                                        prefix = "";
                                    }
                                    else
                                    {
                                        // Searches the in-scope prefixes for one already bound to
                                        // the attribute's namespace; the empty prefix is skipped
                                        // because an unprefixed attribute name is in no namespace.
                                        NamespaceResolver resolver = getNamespaceResolver();
                                        IEnumerator<String> prefixes = resolver.iteratePrefixes();
                                        while (prefixes.MoveNext())
                                        {
                                            String p = prefixes.Current;
                                            if (p.Length == 0)
                                            {
                                                continue;
                                            }

                                            if (@namespace.Equals(resolver.getURIForPrefix(p, false)))
                                            {
                                                prefix = p;
                                                break;
                                            }
                                        }

                                        // When no in-scope prefix fits, a candidate comes from the
                                        // declared name's prefix, then the name pool's suggestion,
                                        // and finally "ns".
                                        if (prefix == null)
                                        {
                                            // no prefix - invent one
                                            prefix = use.getTargetComponentName().getPrefix();
                                            if (prefix.Length == 0)
                                            {
                                                prefix = namePool.suggestPrefixForURI(@namespace);
                                            }

                                            if (prefix == null)
                                            {
                                                prefix = "ns";
                                            }

                                            // Appends "1" until the prefix is unbound or already
                                            // bound to this namespace; for example, if "ns" and
                                            // "ns1" are bound elsewhere the loop ends with "ns11".
                                            while (true)
                                            {
                                                NamespaceUri in2 = getNamespaceResolver().getURIForPrefix(prefix, false);
                                                if (in2 == null || in2.Equals(@namespace))
                                                {
                                                    break;
                                                }

                                                prefix += "1";
                                            }

                                            // The caller receives the new binding through
                                            // additionalNamespaces so the prefix is declared on
                                            // the element.
                                            additionalNamespaces.Add(new NamespaceBinding(prefix, @namespace));
                                        }
                                    }

                                    // Reuses the fingerprint from the key iterator with the chosen
                                    // prefix; the attribute has no source location and is flagged
                                    // with ReceiverOption.DEFAULTED_VALUE.
                                    NodeName attName = new CodedName(nameCode, prefix, getNamePool());
                                    out1 = out1.put(new AttributeInfo(attName, use.getAttributeDeclaration().getSimpleType(), value.ToString(), Loc.NONE, ReceiverOption.DEFAULTED_VALUE));
                                }
                            }


                        }
                    }
                }
            }
            previousAttributeMap = @in;
            previousValidatedAttributes = out1;
            // Stores the caller's list itself, so later additions to that list are also replayed
            // on a cache hit.
            previousNamespaceBindings = additionalNamespaces;
            return out1;
        }

        private void checkNamespaceSensitiveDefaultValue(AttributeUse use, UnicodeString value)
        {
            // Validates using the configuration's conversion rules and the current namespace
            // resolver; any failure is reported against the containing element.
            if (use.getAttributeDeclaration().getSimpleType().validateContent(
                    value, getNamespaceResolver(), getConfiguration().getConversionRules()) != null)
            {
                ValidationFailure err = new ValidationFailure("The namespace-sensitive default value is invalid in the namespace context where it is being used");
                err.setSchemaType(getSchemaType());
                reportValidationError(err, true, getContainingElementLocationId());
            }
        }

        private void mismatchWithFixedValue(NodeName attName, String value, Location location, AttributeUse use, AttributeDecl decl)
        {
            AtomicSequence attVal;
            // The required value comes from the use when one exists, otherwise from the
            // declaration, and it appears in the message only if it is an AtomicValue.
            if (use != null)
            {
                attVal = use.getUnderlyingFixedValue();
            }
            else
            {
                attVal = decl.getFixedValue();
            }

            ValidationFailure err = new ValidationFailure("The actual value " + Err.wrap(value, Err.VALUE) +
                    " of attribute " + Err.wrap(attName.getDisplayName(), Err.ATTRIBUTE) +
                    " does not match the required fixed value " +
                    (attVal is AtomicValue ? Err.wrap(attVal.getUnicodeStringValue(), Err.VALUE) : ""));
            err.setConstraintReference(1, "cvc-au", "0");
            err.setSchemaType(getSchemaType());
            reportValidationError(err, false, makeAttributeLocation(attName, location));
        }

        /**
         * Report the fact that NOTATION is an abstract type
         *
         * @throws XPathException always
         */

        private void notationIsAbstract(Location location)
        {
            // Raised for a value whose type is exactly xs:NOTATION; the check in
            // validateAttributes decides when this applies.
            ValidationFailure err = new ValidationFailure(
                    "Cannot validate against type xs:NOTATION (only against a subtype defining an enumeration of values)");
            err.setConstraintReference(1, "enumeration-required-notation", "0");
            err.setSchemaType(getSchemaType());
            reportValidationError(err, false, location);
        }

        /**
         * Report multiple ID attributes for the same element
         *
         * @throws XPathException always, indicating an invalid element
         */

        private void multipleIdAttributes(NodeName attName, Location location)
        {
            // Called only from the XSD 1.0 branch of validateAttributes, when a second ID-typed
            // attribute is seen.
            ValidationFailure err = new ValidationFailure("Element has more than one ID attribute");
            err.setConstraintReference(1, "cvc-complex-type", "5");
            err.setSchemaType(getSchemaType());
            reportValidationError(err, false, makeAttributeLocation(attName, location));
        }

        /**
         * Report attribute present when no attributes are allowed
         *
         * @throws XPathException always
         */

        private void attributeIsNotAllowed(NodeName attName, Location location)
        {
            String extra = "";
            // Looks for the first declared use with the same local name and adds a hint naming the
            // namespace that use expects; with no such use the message has no hint.
            if (declaredAttributes != null)
            {
                IEnumerator<AttributeUse> iter = declaredAttributes.valueIterator();
                while (iter.MoveNext())
                {
                    AttributeUse u = iter.Current;
                    if (u.getTargetComponentName().getLocalPart().Equals(attName.getLocalPart()))
                    {
                        NamespaceUri corrns = u.getTargetComponentName().getNamespaceUri();
                        if (corrns.isEmpty())
                        {
                            extra = " (it would be allowed in no namespace)";
                        }
                        else
                        {
                            extra = " (it would be allowed in namespace " + corrns + ")";
                        }

                        break;
                    }
                }
            }

            ValidationFailure err = new ValidationFailure("Attribute " +
                    Err.wrap(attName.getDisplayName(), Err.ATTRIBUTE) + " is not allowed on " +
                    getContainingElementName() +
                    extra);
            err.setConstraintReference(1, "cvc-complex-type", "3");
            err.setSchemaType(getSchemaType());
            reportValidationError(err, true, makeAttributeLocation(attName, location));
        }

        /**
         * Attribute xsi:nil is present on a non-nillable element
         *
         * @throws XPathException always, invariably
         */

        private void reportNotNillable(NodeName attName, Location location)
        {
            ValidationFailure err = new ValidationFailure("The element is not nillable, so xsi:nil must not be present");
            err.setConstraintReference(1, "cvc-elt", "3.1");
            err.setSchemaType(getSchemaType());
            reportValidationError(err, true, makeAttributeLocation(attName, location));
        }

        /**
         * Report no attribute declaration is available for an attribute, despite a strict anyAttribute wildcard
         *
         * @throws XPathException always
         */

        private void noAttributeDeclarationAvailable(NodeName attName, Location location)
        {
            ValidationFailure err = new ValidationFailure("The <xs:anyAttribute> that matches attribute " +
                    Err.wrap(attName.getDisplayName(), Err.ATTRIBUTE) +
                    " requires strict validation, but no attribute declaration is available");
            err.setConstraintReference(1, "cvc-wildcard", "2");
            err.setSchemaType(getSchemaType());
            reportValidationError(err, false, makeAttributeLocation(attName, location));
        }

        /**
         * Attribute doesn't match the wildcard
         *
         * @throws XPathException always
         */

        private void attributeDoesNotMatchWildcard(NodeName attName, PreparedSchema schema, Location location)
        {
            // The wildcard supplies its own explanation of why the name did not match, and it is
            // appended to the message.
            string explanation = attributeWildcard.getWildcard().reasonForNonMatch(attName, false, schema, null);
            ValidationFailure err = new ValidationFailure("Attribute " + Err.wrap(attName.getDisplayName(), Err.ATTRIBUTE) +
                    " is not allowed on " + getContainingElementName() + ". " + explanation);
            err.setConstraintReference(1, "cvc-complex-type", "3.2.1");
            err.setSchemaType(getSchemaType());
            reportValidationError(err, false, makeAttributeLocation(attName, location));
        }

        /// <summary>
        /// Pairs the containing element with the attribute's name and source location, so errors
        /// point at the attribute rather than the element.
        /// </summary>
        private AttributeLocation makeAttributeLocation(NodeName attName, Location location)
        {
            AttributeLocation attributeLocation;
            attributeLocation = new AttributeLocation(getContainingElement(),
                    attName.getStructuredQName(), location);
            return attributeLocation;
        }

        /**
         * Get the type annotation for the most recently validated attribute.
         *
         * @return the type of the most recently validated attribute, or null if none has been validated.
         */

        public SimpleType getMostRecentAttributeType()
        {
            // Set only when a declaration was found for an attribute, and not reset between
            // elements, so it may still refer to an earlier element.
            return latestAttributeType;
        }


        /**
         * Notify an element node.
         * If any namespace is required, the namespace code must have been allocated
         * previously.
         *
         * @throws XPathException if the node's attributes are invalid
         */
        public override void startElement(NodeName elemName, SchemaType type,
                         AttributeMap attributes, NamespaceMap namespaces, Location location, int properties)
        {

            // Must be reset here because validateAttributes only increments the counter, and a
            // stale count would report spurious duplicate IDs.
            idAttributes = 0; // reset at start of each element
            // Checked before the start event goes on, so a child element inside a nilled element
            // is rejected first.
            checkNoChildrenWhenNil(location);
            if (childValidator is SkipValidator)
            {
                // subtree is unvalidated, so we can keep element annotations
                properties |= 4194304;
            }

            // Pending messages are written only after this base call, and only when it has left
            // the element locally invalid.
            base.startElement(elemName, type, attributes, namespaces, location, properties);
            if (locallyInvalid && pendingMessages != null)
            {
                foreach (String message in pendingMessages)
                {
                    // Each pending message goes downstream as a comment with no location.
                    nextReceiver.comment(StringView.of(message), Loc.NONE, 0);
                }
            }
        }

        public override void characters(UnicodeString chars, Location locationId, int properties)
        {
            // A nilled element must have no character content; the check runs before the text is
            // passed straight to the next receiver.
            checkNoCharactersWhenNil(locationId);
            nextReceiver.characters(chars, locationId, properties);
        }

        /// <summary>
        /// Chooses the child validator for an element matched by an element wildcard and returns
        /// the type it will be annotated with; for example, under "lax" with no declaration and no
        /// xsi:type the result is AnyType with a LaxValidator.
        /// </summary>
        protected internal SchemaType processWildcardTerm(Wildcard card, NodeName elementName, Location locationId)
        {

            SchemaType declaredType;

            StructuredQName name = elementName.getStructuredQName();
            int tag = elementName.getFingerprint();

            Configuration config = getConfiguration();
            PipelineConfiguration pipe = getPipelineConfiguration();

            String processContents = card.getProcessContents();
            SchemaType xsiType = getValidationContext().getXSIType();
            switch (processContents)
            {
                case "lax":
                    // The declaration is looked up by fingerprint among the schema's global
                    // element declarations.
                    ElementDecl elementDecl = (ElementDecl)getValidationContext().getSchema().getElementDecl(tag);
                    if (elementDecl != null)
                    {
                        makeChildValidator(elementDecl, name, locationId, 0);
                        childValidator.setContainingElement(name, locationId);
                        declaredType = childValidator.getAnnotation();
                    }
                    else if (xsiType != null)
                    {
                        // No declaration in schema, but xsi:type is present, so use it
                        IList<ValidationFailure> reasons = new List<ValidationFailure>(1);
                        childValidator = ContentValidator.makeValidator(null, name, locationId,
                                                                        getValidationContext(), xsiType, 0, pipe, getNextReceiver(), reasons);
                        if (reasons.Count != 0)
                        {
                            reportValidationError(reasons[0], true, locationId);
                            childValidator = new SkipValidator(getNextReceiver());
                            declaredType = AnyType.INSTANCE;
                        }
                        else
                        {
                            declaredType = childValidator.getAnnotation();
                        }
                    }
                    else
                    {
                        // With neither a declaration nor xsi:type the element is validated laxly
                        // and annotated as AnyType.
                        childValidator = new LaxValidator(getNextReceiver());
                        childValidator.setContainingElement(name, locationId);
                        declaredType = AnyType.INSTANCE;
                    }

                    break;
                case "strict":
                    ElementDecl decl = (ElementDecl)getValidationContext().getSchema().getElementDecl(tag);
                    if (decl == null)
                    {
                        // Under "strict" the element needs a declaration or an xsi:type; without
                        // either the error is reported and AnyType is returned at once, skipping
                        // the derivation check below, and childValidator is not replaced.
                        if (xsiType == null)
                        {
                            String message = "No element declaration found for element " + Err.wrap(elementName.getDisplayName(), Err.ELEMENT);
                            if (getContainingElement() != null)
                            {
                                message = "In content of " + getContainingElementName() + ": " + message;
                            }

                            ValidationFailure err = new ValidationFailure(message);
                            err.setConstraintReference(1, "cvc-wildcard", "2");
                            err.setSchemaType(getSchemaType());
                            reportValidationError(err, true, locationId);
                            return AnyType.INSTANCE;
                        }
                        else
                        {
                            // No declaration exists here, so the child validator is made from a
                            // null declaration, with the xsi:type read earlier present.
                            makeChildValidator(null, name, locationId, 0);
                        }
                    }
                    else
                    {
                        makeChildValidator(decl, name, locationId, 0);
                    }

                    childValidator.setContainingElement(elementName.getStructuredQName(), locationId);
                    declaredType = childValidator.getAnnotation();

                    break;
                // "skip" and any other value lead here: the subtree passes unvalidated with
                // AnyType, and the validation context is handed on explicitly.
                default:
                    declaredType = AnyType.INSTANCE;
                    childValidator = new SkipValidator(getNextReceiver());
                    childValidator.setValidationContext(getValidationContext());
                    break;
            }

            // The check below runs only for validated children; it casts the current schema type
            // to UserComplexType, so it assumes this validator is for a user-defined complex type.
            if (!(childValidator is SkipValidator))
            {
                UserComplexType parentType = (UserComplexType)getSchemaType();
                CompiledComplexType ptype = getValidationContext().getSchema().getCompiledComplexType(parentType);

                // Only schemas that are not XSD 1.0 compare a wildcard-matched element's type with
                // the context-determined type of a same-named element particle in the parent's
                // content model.
                if (getValidationContext().getSchema().getXsdVersion() != Configuration.XSD10)
                {
                    SchemaType baseType = ptype.getContextDeterminedTypeForElement(name);
                    SchemaType newType = childValidator.getSchemaType();
                    if (baseType != null && newType != null)
                    {
                        // test that the child's type is validly derived from the type for the particle name
                        try
                        {
                            // A SchemaException thrown here means the child's type is not validly
                            // derived, and it is reported as a validation error carrying the
                            // exception's message.
                            config.checkTypeDerivationIsOK(newType, baseType, 0);
                        }
                        catch (SchemaException err)
                        {
                            ValidationFailure err2 = new ValidationFailure(
                                    "The governing type (" + newType.getDescription() +
                                            ") of the " + Err.wrap(elementName.getDisplayName(), Err.ELEMENT) +
                                            " element which matches against a wildcard is not substitutable for the " +
                                            "context-determined type of the element particle named " + elementName.getDisplayName() +
                                            " within the content model of type " + parentType.getDescription() + ". " +
                                            err.Message);
                            err2.setConstraintReference(1, "cvc-complex-type", "5");
                            err2.setSchemaType(getSchemaType());
                            reportValidationError(err2, true, locationId);
                        }

                    }

                }
            }

            return declaredType;
        }

    }

}
