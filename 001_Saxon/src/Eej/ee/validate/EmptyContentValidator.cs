using Saxon.Ejava;

namespace Saxon.Eej.ee.validate {
    using System;
    using Saxon.Hej;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Eej.ee.schema;
    using Saxon.Hej.@event;
    using Saxon.Hej.str;
    using XPathException = Saxon.Hej.trans.XPathException;
    using ValidationFailure = Saxon.Hej.type.ValidationFailure;
    using Location = Saxon.Hej.s9api.Location;
    using Loc = Saxon.Hej.expr.parser.Loc;

    /**
     * Validator for element content that is declared to be empty
     */
    public class EmptyContentValidator : AttributeValidator {

        private bool allowTextNodes;
        private Location locationId;
        private UnicodeBuilder buffer = null;
        private SchemaType schemaType;


        public EmptyContentValidator(UserComplexType type, Receiver next) : base(next) {
            schemaType = type;
            setAttributeGroup(type.getCombinedAttributeGroup());
            // A mixed empty content model allows text but no child elements, so whether character
            // data is allowed follows from the mixed flag alone.
            allowTextNodes = type.isMixedContent();
            setAnnotation(type);
        }

        public override SchemaType getSchemaType() {
            return schemaType;
        }

        /**
         * Get a child validator to handle the content of an element
         *
         * @return The appropriate child validator
         */

        protected internal override ContentValidator getChildValidator() {
            return new AnyTypeValidator(getNextReceiver());
        }

        /**
         * Notify the start of an element.
         * @param elemName the element name
         * @param type the statically-known type of the element, or null if unknown
         * @param attributes the attributes of the element, excluding any that define namespace undeclarations
         * @param namespaces the in-scope namespace bindings for the element, as an efficient-to-access object
         * @param location location of the element node in the source
         * @param properties bit-significant properties of the element node
         * @throws XPathException if the event is invalid
         */

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties) {
            // The saved location is used later by endElement to report the xsi:nil together with a
            // fixed-value error.
            locationId = location.saveLocation();
            ValidationFailure err = new ValidationFailure(
                    "Invalid child element " + Err.wrap(elemName.getDisplayName(), Err.ELEMENT) + ", " +
                            getContainingElementName() + " has an empty content model");
            err.setConstraintReference(1, "cvc-complex-type", "2.1");
            err.setSchemaType(getSchemaType());
            // The error is recoverable. The child is then passed on as xs:anyType so that its
            // subtree is still checked and any further errors are found.
            reportValidationError(err, true, location);
            // continue to validate (allowing recovery from the error to deliver multiple errors from a single validation)
            buffer = null;
            base.startElement(elemName, AnyType.INSTANCE, attributes, namespaces, location, properties);
        }

        /**
         * Notify character data.
         * @param chars the content of the character data
         * @param locationId location of the character data
         * @param properties : a set of bit-significant properties
         */

        public override void characters(UnicodeString chars, Location locationId, int properties) {
            checkNoCharactersWhenNil(locationId);
            if (allowTextNodes) {
                ElementDecl decl = getElementDeclaration();
                // Text is buffered only when the declaration has a fixed value or a default value;
                // otherwise endElement has nothing to compare against.
                if (decl != null && (decl.getFixedValue() != null || decl.getDefaultValueLexicalForm() != null)) {
                    // Only if we're handling a default/fixed value do we need to buffer the content in
                    // order to check it.
                    if (buffer == null) {
                        buffer = new UnicodeBuilder();
                    }
                    buffer.accept(chars);
                }
            } else {
                ValidationFailure err = new ValidationFailure(
                        "Character data is not allowed: " + getContainingElementName() + " has an empty content model");
                err.setConstraintReference(1, "cvc-complex-type", "2.1");
                err.setSchemaType(getSchemaType());
                reportValidationError(err, true, locationId);
                // error deliberately ignored, for recovery
            }
            // Character data is always passed on, even after an error, so the output keeps the
            // full content.
            nextReceiver.characters(chars, locationId, properties);
        }

        /**
         * Notify the end of the element.
         */
        public override void endElement() {
            // An element with a fixed value may not be nilled (cvc-elt.3.2.2).
            if (isNilled()) {
                ElementDecl decl = getElementDeclaration();
                if (decl != null && decl.getFixedValue() != null) {
                    ValidationFailure err = new ValidationFailure(
                            "An element with xsi:nil='true' must not have a fixed value");
                    err.setConstraintReference(1, "cvc-elt", "3.2.2");
                    err.setSchemaType(getSchemaType());
                    reportValidationError(err, true, locationId);
                }
            }
            if (allowTextNodes) {
                ElementDecl decl = getElementDeclaration();
                if (decl != null) {
                    UnicodeString defaultLex = decl.getDefaultValueLexicalForm();
                    UnicodeString fixedLex = decl.getFixedValueLexicalForm();
                    // The default applies only when no text was buffered. An empty buffer counts
                    // as absent, so a default "5" is written out for <e></e> as if it were
                    // <e>5</e>.
                    if (defaultLex != null && !isNilled() && (buffer == null || buffer.isEmpty())) {
                        // We don't know how to handle the constraint if the schema type allowed element children,
                        // because the instance might or might not supply them, but we check this case when the
                        // type has no element children anyway.
                        characters(defaultLex, Loc.NONE, 0);
                    } else if (fixedLex != null) {
                        UnicodeBuilder b = buffer;
                        if (b == null || b.isEmpty()) {
                            // When there is no content, the fixed value is supplied as the
                            // content. Supplying it through characters() means the nil check also
                            // applies to it.
                            characters(fixedLex, Loc.NONE, 0);
                        } else {
                            // Content is compared with the fixed lexical form exactly, with no
                            // whitespace normalization; for example " 5" does not match a fixed
                            // value "5".
                            if (!b.toUnicodeString().Equals(fixedLex)) {
                                ValidationFailure err = new ValidationFailure("The content " + Err.wrap(buffer.ToString(), Err.VALUE) +
                                        " of " + getContainingElementName() + " does not match the fixed value " + Err.wrap(fixedLex, Err.VALUE));
                                err.setConstraintReference(1, "cvc-elt", "5.2.2.2");
                                err.setSchemaType(getSchemaType());
                                reportValidationError(err, true, getContainingElementLocationId());
                            }
                        }
                    }
                }
            }
            base.endElement();
        }


    }
}
