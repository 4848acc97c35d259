using System;
using System.Collections.Generic;

using Saxon.Eej.ee.schema;
using Saxon.Hej.om;

namespace Saxon.Eej.ee.validate
{
    /**
     * The AllElementValidator enforces validity against an "xs:all" complex type,
     * and validates the content of such elements.
     */
    public class AllElementValidator : AttributeValidator
    {
        /// <summary>
        /// Validates element content against an xs:all compositor. Element particles are counted by
        /// position in counters, and the wildcard particles share the low indexes of the same
        /// array.
        /// </summary>
        private readonly UserComplexType type;
        private readonly AllModelGroup allGroup;
        private readonly bool mixed;
        private readonly bool emptiable;
        /// <summary>
        /// One count per particle. A slot set to int.MinValue means its excess has already been
        /// reported, which keeps the minimum check in endElement from reporting it again.
        /// </summary>
        private readonly int[] counters;
        /// <summary>
        /// True when whitespace stripping is configured. Whitespace-only text in element-only
        /// content is then dropped rather than passed on.
        /// </summary>
        private bool ignoreIgnorable;
        /// <summary>
        /// Stays true until a child element or mixed text arrives. An emptiable group with no
        /// content skips the minOccurs checks.
        /// </summary>
        private bool empty = true;
        /// <summary>
        /// Set once an element matches open content in suffix mode. Any later element that matches
        /// a group particle is then reported.
        /// </summary>
        private bool inOpenSuffix = false;

        internal AllElementValidator(UserComplexType type, Hej.@event.Receiver next) : base(next)
        {
            this.type = type;
            mixed = type.isMixedContent();
            setAnnotation(type);
            setAttributeGroup(type.getCombinedAttributeGroup());
            // The type must have an xs:all compositor. Without one there are no minima to size
            // counters from.
            ModelGroupParticle allGroupParticle = type.getAllCompositor();
            if (allGroupParticle == null)
            {
                throw new Ejava.lang.IllegalStateException("Calling xs:all validator, cannot find xs:all compositor");
            }
            allGroup = (AllModelGroup)allGroupParticle.getGroup();
            emptiable = allGroupParticle.isEmptiable();
            // The counter array length follows the minima array, which covers both the wildcards
            // and the element particles.
            counters = new int[allGroup.getMinima().Length];
        }

        /**
         * Set the PipelineConfiguration
         *
         * @param pipe the pipeline configuration
         */
        public override void setPipelineConfiguration(Hej.@event.PipelineConfiguration pipe)
        {
            base.setPipelineConfiguration(pipe);
            // Read here rather than in the constructor because the configuration is only available
            // once the pipeline is set.
            ignoreIgnorable = (getConfiguration().getParseOptions().getSpaceStrippingRule() != NoElementsSpaceStrippingRule.INSTANCE);
        }

        /**
         * Get the schema type
         *
         * @return the complex type
         */
        /*@NotNull*/
        public override Hej.type.SchemaType getSchemaType()
        {
            return type;
        }

        /**
         * Process the startElement event
         *
         * @param elemName           the element name
         * @param suppliedType       type annotation (not used)
         * @param attributes         the supplied attributes to the element
         * @param namespaces         the namespace bindings (not used)
         * @param location           the location of the event in the source, if known
         * @param properties         any special properties of this element
         * @throws Hej.trans.XPathException if there is a failure in downstream processing
         */
        public override void startElement(Hej.om.NodeName elemName, Hej.type.SchemaType suppliedType, /*@NotNull*/ Hej.om.AttributeMap attributes, /*@NotNull*/ Hej.om.NamespaceMap namespaces, Hej.s9api.Location location, int properties)
        {
            NamePool pool = getConfiguration().getNamePool();
            Hej.type.SchemaType elementType = null;
            int nameCode = elemName.obtainFingerprint(pool);
            empty = false;

            Hej.z.IntToIntMap nameTable = allGroup.getCounterMap();
            // A lookup miss returns the map's default value, which is how an unknown element name
            // is detected.
            int index = nameTable.get(nameCode);
            bool found = index != nameTable.getDefaultValue();
            bool tryWildcards = !found;
            if (found)
            {
                // The count is incremented before the limit test. With maxOccurs 1, the second
                // occurrence gives counter 2 > 1, so wildcards are tried next. A max of -1 means
                // unbounded.
                int counter = ++counters[index];
                int max = allGroup.getMaxima()[index];
                tryWildcards = max != -1 && counter > max;
            }

            if (tryWildcards)
            {
                // check whether it matches a wildcard
                IList<ElementWildcard> wildcards = allGroup.getWildcards();
                // w tracks the wildcard's position, which is also its index into counters.
                int w = 0;
                foreach (var wc in wildcards)
                {
                    if (wc.getWildcard().matches(elemName, true, getValidationContext().getSchema(), type))
                    {

                        if (inOpenSuffix)
                        {
                            reportNotAllowedInSuffix(elemName, location);
                        }
                        int counter = ++counters[w];
                        int excessMax = wc.getMaxOccurs();
                        if (excessMax != -1 && counter > excessMax)
                        {
                            reportExcess(elemName, location, excessMax);
                            // Setting this to int.MinValue means later increments stay negative.
                            // The excess is then not reported again, and endElement skips it
                            // because count is below zero.
                            counters[w] = int.MinValue;    // disable further testing
                        }
                        elementType = processWildcardTerm(wc.getWildcard(), elemName, location);
                        break;
                    }
                    else
                    {
                        w++;
                    }
                }
                // Open content is tried only after none of the group's own wildcards matched.
                if (elementType == null)
                {
                    Wildcard owc = type.getOpenContentWildcard();
                    if (owc != null && owc.matches(elemName, true, getValidationContext().getSchema(), type))
                    {
                        elementType = processWildcardTerm(owc, elemName, location);
                        // The suffix state is switched on only for suffix mode. Interleave-mode
                        // open content leaves later group elements allowed.
                        inOpenSuffix = (type.getOpenContentMode() == Hej.type.OpenContentVariety.SUFFIX);
                    }
                }
                if (elementType == null)
                {
                    if (found)
                    {
                        reportExcess(elemName, location, allGroup.getMaxima()[index]);
                        counters[index] = int.MinValue;    // disable further testing
                    }
                    else
                    {
                        string explanation = "";
                        // A reason for the failed match is added only when there is exactly one
                        // wildcard, since with several there is no single reason to give.
                        if (wildcards.Count == 1)
                        {
                            ElementWildcard wc = wildcards[0];
                            explanation = ". " + wc.getWildcard().reasonForNonMatch(elemName, true, getValidationContext().getSchema(), type);
                        }
                        reportNotAllowed(elemName, location, explanation);

                    }
                    // for error recovery...
                    childValidator = new AnyTypeValidator(nextReceiver);
                    elementType = Hej.type.AnyType.INSTANCE;

                }
            }
            else
            {
                // found in the xs:all list. Create a child validator.
                if (inOpenSuffix)
                {
                    reportNotAllowedInSuffix(elemName, location);
                }
                // The name was found in the counter map, so a declaration is expected in the
                // declaration map under the same fingerprint.
                ElementDecl decl = allGroup.getDeclarationMap().get(nameCode);
                makeChildValidator(
                        decl,
                        elemName.getStructuredQName(),
                        location, 0);
                // The annotation passed downstream is the type chosen by the child validator for
                // this declaration.
                elementType = childValidator.getAnnotation();
            }

            // Every path sets elementType before this point, so the start tag is always forwarded.
            base.startElement(elemName, elementType, attributes, namespaces, location, properties);
        }


        /**
         * Output validation error indicating an excess occurrence of the containing model
         * group (most commonly the content of the element, or the contained part of a
         * larger model group)
         *
         * @param elemName   identifies the element that is out of order or otherwise not allowed here
         * @param locationId location of the event in the source, if known
         * @param maxAllowed the maximum number of occurrences permitted
         */
        private void reportExcess(Hej.om.NodeName elemName, Hej.s9api.Location locationId, int maxAllowed)
        {
            Hej.type.ValidationFailure err =
                new Hej.type.ValidationFailure("Element " + Hej.trans.Err.wrap(elemName.getDisplayName(), Hej.trans.Err.ELEMENT) +
                    " exceeds limits defined in xs:all group: maxOccurs is " + maxAllowed);
            err.setConstraintReference(1, "cvc-model-group", "1");
            err.setSchemaType(type);
            reportValidationError(err, true, locationId);
        }

        /**
         * Output validation error when an element is not allowed at all
         *
         * @param elemName   identifies the element that is out of order or otherwise not allowed here
         * @param locationId location of the event in the source, if known
         * @param reason     explanatory text
         */
        private void reportNotAllowed(Hej.om.NodeName elemName, Hej.s9api.Location locationId, string reason)
        {
            Hej.type.ValidationFailure err =
                new Hej.type.ValidationFailure("Element " + Hej.trans.Err.wrap(elemName.getDisplayName(), Hej.trans.Err.ELEMENT) +
                    " is not allowed in the content of the xs:all group" + reason);
            err.setConstraintReference(1, "cvc-complex-content", "1");
            err.setSchemaType(type);
            reportValidationError(err, true, locationId);
        }

        private void reportNotAllowedInSuffix(Hej.om.NodeName elemName, Hej.s9api.Location locationId)
        {
            Hej.type.ValidationFailure err =
                new Hej.type.ValidationFailure("Element " + Hej.trans.Err.wrap(elemName.getDisplayName(), Hej.trans.Err.ELEMENT) +
                    " cannot appear in the content of the xs:all group after an element that matches open content with mode=suffix");
            err.setConstraintReference(1, "cvc-complex-content", "2");
            err.setSchemaType(type);
            reportValidationError(err, true, locationId);
        }

        /**
         * Get the child validator associated with the element (its content model)
         * @return null if there is no child validator (all children are ignored)
         */
        protected internal override ContentValidator getChildValidator()
        {
            return childValidator;
        }

        /**
         * Character data
         */
        public override void characters(/*@NotNull*/ Hej.str.UnicodeString chars, Hej.s9api.Location locationId, int properties)
        {
            checkNoCharactersWhenNil(locationId);
            // In mixed content any text is allowed, and it makes the element count as non-empty
            // for the emptiable check.
            if (mixed)
            {
                nextReceiver.characters(chars, locationId, properties);
                empty = false;
            }
            else if (Hej.value.Whitespace.isAllWhite(chars))
            {
                // Whitespace-only text does not make the element non-empty, even when it is passed
                // on.
                if (!ignoreIgnorable)
                {
                    nextReceiver.characters(chars, locationId, properties);
                }
            }
            else
            {
                Hej.type.ValidationFailure err =
                        new Hej.type.ValidationFailure("The content model for the type " + type.getDescription() + " does not allow character content");
                err.setConstraintReference(1, "cvc-complex-type", "2.3");
                err.setSchemaType(type);
                reportValidationError(err, true, locationId);
            }
        }

        /**
         * End of element
         */
        public override void endElement()
        {
            // Check minOccurs in the case of element particles, and recover after errors

            if (empty && emptiable || isNilled())
            {
                // skip the check
            }
            else
            {
                IList<ElementWildcard> wildcards = allGroup.getWildcards();
                int[] minima = allGroup.getMinima();
                // Element particles occupy the indexes after the wildcards, so this loop starts at
                // wildcards.Count.
                for (int w = wildcards.Count; w < counters.Length; w++)
                {
                    int count = counters[w];
                    if (count < minima[w])
                    {
                        if (count >= 0)
                        {        // don't produce two error messages for the same element
                            String displayName = allGroup.getNameCodes()[w].getDisplayName();
                            string container;
                            // With no containing element, the message names the declaration for an
                            // anonymous type, or the type itself.
                            if (getContainingElement() == null)
                            {
                                // Then this xs:all group must be the entire content model of a complex type, and there is no
                                // containing element: report an error against the type. We assume that the error can only arise
                                // as the result of expanding an named content model group (which is allowed in XSD 1.0).
                                if (type.isAnonymousType())
                                {
                                    StructuredQName containingDeclarationName = type.getContainingDeclarationName();
                                    container = "element " + containingDeclarationName.getDisplayName();
                                }
                                else
                                {
                                    container = "element of type " + type.getDescription();
                                }
                            }
                            else
                            {
                                container = getContainingElementName();
                            }
                            Hej.type.ValidationFailure err = new Hej.type.ValidationFailure("In content of " + container + ": element " + Hej.trans.Err.wrap(displayName, Hej.trans.Err.ELEMENT) +
                                        (count == 0 ? " is not present" : " has " + count + " occurrence" + (count == 1 ? "" : "s") + " but minOccurs is " + allGroup.getMinima()[w]));
                            err.setConstraintReference(1, "cvc-model-group", "3");
                            err.setSchemaType(type);
                            reportValidationError(err, true, getContainingElementLocationId());
                        }
                    }
                }
                int i = 0;
                // Wildcards take counter indexes 0 to Count-1, in the same order used in
                // startElement.
                foreach (ElementWildcard wc in wildcards)
                {
                    int count = counters[i++];
                    int minOccurs = wc.getMinOccurs();
                    if (count < minOccurs)
                    {
                        if (count >= 0)
                        {    // don't produce two error messages for the same element
                            string wildcardMin = "In content of " + (getContainingElement() == null ? "element of type " + type.getDescription() : Hej.trans.Err.wrap(getContainingElement().getDisplayName(), Hej.trans.Err.ELEMENT)) + ": " +
                                                 (count == 0 ? "No" : "Only " + count) + " child element" + (count == 1 ? "" : "s") +
                                                 " found to match element wildcard with minOccurs=" + minOccurs;
                            Hej.type.ValidationFailure err = new Hej.type.ValidationFailure(wildcardMin);
                            err.setConstraintReference(1, "cvc-model-group", "3");
                            err.setSchemaType(type);
                            reportValidationError(err, true, getContainingElementLocationId());
                        }
                    }
                }
            }
            // The end tag is forwarded even after errors are reported, so downstream receivers
            // stay balanced.
            nextReceiver.endElement();
        }
    }
}
