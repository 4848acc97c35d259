using System.Collections.Generic;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Hej.lib;
using Saxon.Eej.ee.schema;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.s9api;

namespace Saxon.Eej.ee.validate
{ 
    /**
    * Validator class to validate element content (lax validation)
    */

    public class LaxValidator : ContentValidator
    {
        public LaxValidator(Receiver next) : base(next) { }

        public override SchemaType getSchemaType()
        {
            return null;
        }

        /**
        * Validate element start tag (lax validation: search for a matching element declaration
        * to validate the contents)
        */

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes,
                NamespaceMap namespaces, Location location, int properties)
        {

            // The lookup covers global element declarations only. The cast gives null when the
            // schema declares no element of this name, and that null is passed on with lax
            // validation.
            int fp = elemName.obtainFingerprint(getNamePool());
            var elementDecl = (ElementDecl)getValidationContext().getSchema().getElementDecl(fp);
            makeChildValidator(elementDecl, elemName.getStructuredQName(), location, Validation.LAX);

            // This is checked against the current element's nilled state, so a child element under
            // a nilled parent is reported here.
            checkNoChildrenWhenNil(location);

            // Every attribute is rebuilt with its own type annotation before the element is passed
            // on.
            IList<AttributeInfo> atts = new List<AttributeInfo>(attributes.size());
            foreach (AttributeInfo att in attributes)
            {
                atts.Add(processAttribute(att));
            }
            AttributeMap newAtts = SequenceTool.attributeMapFromList(atts);

            // The caller's type is replaced by the annotation chosen by the child validator just
            // created.
            type = childValidator.getAnnotation();
            base.startElement(elemName, type, newAtts, namespaces, location, properties);
        }

        protected internal override ContentValidator getChildValidator()
        {
            return childValidator;
        }

        /**
         * Validate an attribute against its global attribute declaration, if there is one.
         * An xml:id attribute is validated even when no declaration is available.
         *
         * @param att the attribute about to be written
         * @return the attribute, with its type annotation
         * @throws XPathException on any failure
         */

        protected internal AttributeInfo processAttribute(AttributeInfo att)
        {
            var value = att.getValue();
            // This stays xs:untypedAtomic unless a declaration validates the value or the name is
            // xml:id.
            SimpleType type = BuiltInAtomicType.UNTYPED_ATOMIC;
            Configuration config = getConfiguration();
            StructuredQName qName = att.getNodeName().getStructuredQName();
            var attributeDecl = (AttributeDecl)getValidationContext().getSchema().getAttributeDecl(qName);
            if (attributeDecl != null)
            {
                var attType = attributeDecl.getSimpleType();
                // When the value is invalid the annotation remains xs:untypedAtomic, because type
                // is set only in the else branch.
                ValidationFailure err = attType.validateContent(StringView.of(att.getValue()).tidy(), getNamespaceResolver(), getConfiguration().getConversionRules());
                if (err != null)
                {
                    // re-use an error code defined for processXsiTypeInformation()
                    err.setConstraintReference(1, "cvc-complex-type", "3");
                    err.setSchemaType(attType);
                    reportValidationError(err, false, att.getLocation());
                }
                else
                {
                    if (attType is UserAtomicType) {
                        value = ((UserAtomicType)attType).getSharedInstance(value); // internalize it, to speed fn:id
                    }
                    type = attType;
                    // A fixed-value mismatch is reported, but the attribute still keeps the
                    // declared type as its annotation.
                    ValueConstraint fixedAtt = attributeDecl.getFixedValueConstraint();
                    if (fixedAtt != null)
                    {
                        var normalized = fixedAtt.testFixedValue(getConfiguration(), StringView.of(value).tidy(), attType, getNamespaceResolver());
                        if (!normalized)
                        {
                            AtomicSequence fixedValue = attributeDecl.getFixedValue();
                            // When the fixed value is not a single AtomicValue, the message ends
                            // without naming it.
                            ValidationFailure err2 = new ValidationFailure(
                                "The actual value " + Err.wrap(value, Err.VALUE) +
                                " of attribute " + Err.wrap(att.getNodeName().getDisplayName(), Err.ATTRIBUTE) +
                                " does not match the required fixed value " +
                                (fixedValue is AtomicValue ? Err.wrap(fixedValue.getUnicodeStringValue(), Err.VALUE) : ""));
                            err2.setConstraintReference(1, "cvc-au", "0");
                            err2.setSchemaType(attType);
                            reportValidationError(err2, false, att.getLocation());
                        }
                    }
                }
            }
            else
            {
                // even with lax validation, we must validate xml:id attributes
                if (qName.hasURI(NamespaceUri.XML) && qName.getLocalPart().Equals("id"))
                {
                    // The ID annotation is assigned before the check, so it is kept even when
                    // validation reports an error.
                    type = BuiltInAtomicType.ID;
                    ValidationFailure err = type.validateContent(StringView.of(att.getValue()).tidy(), getNamespaceResolver(), getConfiguration().getConversionRules());
                    if (err != null)
                    {
                        // re-use an error code defined for processXsiTypeInformation()
                        err.setConstraintReference(1, "cvc-complex-type", "3");
                        err.setSchemaType(type);
                        reportValidationError(err, false, att.getLocation());
                    }
                }
            }
            // Name, location and properties are copied unchanged. The value is the shared instance
            // only for a valid user atomic type.
            return new AttributeInfo(att.getNodeName(), type, value, att.getLocation(), att.getProperties());
        }

        /**
         * Character data. Checks that the element is not nilled, then passes the
         * characters to the next pipeline stage.
         *
         * @param chars  The character content, exactly as written (no normalization has been done)
         * @param locationId
         * @param properties Bit fields holding additional properties relevant to validation
         * @throws XPathException if a failure occurs
         */

        public override void characters(UnicodeString chars, Location locationId, int properties)
        {
            // Text inside a nilled element is reported before the characters are passed on.
            checkNoCharactersWhenNil(locationId);
            base.characters(chars, locationId, properties);
        }
    }

}
