/*
 * Validates the text content of an element whose type is simple, or complex with simple content.
 * Character events are forwarded at once while their text is also collected in a buffer, and the
 * buffered text is checked when the element ends. At that point the nil state, the declaration's
 * default or fixed value and the simple type decide what is checked, and a default or fixed value
 * is emitted as text for an empty element. Any child element is reported as invalid and its
 * subtree is handed to an AnyTypeValidator.
 */
using Saxon.Api;
using Saxon.Hej;
using Saxon.Hej.expr.parser;
using Saxon.Hej.@event;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Eej.ee.schema;
using Saxon.Hej.str;
using ValidationFailure = Saxon.Hej.type.ValidationFailure;

namespace Saxon.Eej.ee.validate
{
    /**
    * A filter that handles text nodes which are descendants of an element
    * annotated as being of a simple type.
    * <p>The filter does the following things:<ul>
    * <li>For text nodes that are not part of a document being validated, it does whitespace
    * trimming and empty node elimination (the same as the standard StripSpaceFilter)</li>
    * <li>Insists that all text nodes within the element are consistent</li>
    * <li>Checks that the content matches the expected type, or converts the value to the required type</li>
    * </ul>
    */

    public class SimpleContentValidator : AttributeValidator
    {

        private SchemaType schemaType;
        private SimpleType simpleType;
        private ValueConstraint fixedValue;
        private UnicodeString fixedValueLexicalForm;
        private ValueConstraint defaultValue;
        /// <summary>
        /// True when the default or fixed lexical form must be checked against simpleType before it
        /// is used in endElement.
        /// </summary>
        private bool needToValidateConstraint;
        /// <summary>
        /// All character content of the element, kept for the checks in endElement.
        /// </summary>
        private readonly UnicodeBuilder buffer = new UnicodeBuilder();

        public SimpleContentValidator(ElementDecl declaration, SchemaType type, Receiver next)
            : base(next)
        {
            // setSchemaType sets needToValidateConstraint to true, so the assignments below must
            // come after it to take effect.
            setSchemaType(type);
            if (declaration is not null)
            {
                defaultValue = declaration.getDefaultValueConstraint();
                fixedValue = declaration.getFixedValueConstraint();
                if (fixedValue is not null)
                {
                    fixedValueLexicalForm = fixedValue.getLexicalForm();
                }
				setNillability(declaration.isNillable() ? Nillability.ALLOWED : Nillability.DISALLOWED);
                // Checked only when the type in use differs from the declared type. Without a
                // declaration there is no default or fixed value to check.
                needToValidateConstraint = type != declaration.getType();
            }
            else
            {
                needToValidateConstraint = false;
            }
        }

        public override SchemaType getSchemaType()
        {
            return schemaType;
        }

        /**
         * Set the schema type against which the content is to be validated
         *
         * @param type the required simple type
         * @throws XPathException if there is no common subtype between the required simple type and the simple content type
         */

        public void setSchemaType(SchemaType type)
        {
            schemaType = type;
            if (type.isSimpleType())
            {
                simpleType = (SimpleType)type;
            }
            else
            {
                // Any complex type is cast to UserComplexType, and its combined attribute group is
                // passed to the base class; another complex type class would make the cast throw
                // InvalidCastException.
                UserComplexType cType = (UserComplexType)type;
                simpleType = cType.getSimpleContentType();
                setAttributeGroup(cType.getCombinedAttributeGroup());
            }

            setAnnotation(schemaType);
            needToValidateConstraint = true;
        }


        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties)
        {
			// Simple content allows no child elements. The child is reported and then still passed
			// on, annotated as AnyType.
			ValidationFailure error = new ValidationFailure("Invalid child element " + 
				Err.wrap(elemName.getDisplayName(), Err.ELEMENT) + ", " + getContainingElementName() + " must have simple content");
			error.setConstraintReference(1, "cvc-type", "3.1.2");
			error.setSchemaType(schemaType);
			reportValidationError(error, true, location);
            base.startElement(elemName, AnyType.INSTANCE, attributes, namespaces, location, properties);
        }

        protected internal override ContentValidator getChildValidator()
        {
            // The subtree of a rejected child goes through an AnyTypeValidator.
            return new AnyTypeValidator(getNextReceiver());
        }

        public override void characters(UnicodeString chars, Location locationId, int properties)
        {
            checkNoCharactersWhenNil(locationId);
            // Text is collected for endElement and also forwarded at once, so downstream receives
            // it before it has been validated.
            buffer.accept(chars);
            if (getNillability() == Nillability.ALLOWED)
            {
                // The value 512 is added to the forwarded properties only when the element may be
                // nil.
                properties |= 512;
            }
            nextReceiver.characters(chars, locationId, properties);
        }



        public override void endElement()
        {
            // A nilled element passes only when it has no text and no fixed value. Each failure
            // path closes the element with base.endElement before returning.
            if (isNilled())
            {
                if (!buffer.isEmpty())
                {
					ValidationFailure error = new ValidationFailure("The " + getContainingElementName() + 
						" has xsi:nil='true' so it cannot have character content");
					error.setSchemaType(schemaType);
					error.setConstraintReference(1, "cvc-elt", "3.2.1");
					reportValidationError(error, true, getContainingElementLocationId());
                    base.endElement();
                    return;
                }
                else if (fixedValue is not null)
                {
					ValidationFailure error = new ValidationFailure("The " + getContainingElementName() + " has a fixed value so it must not be nil");
					error.setConstraintReference(1, "cvc-elt", "3.2.2");
					error.setSchemaType(schemaType);
                    reportValidationError(error, true, getContainingElementLocationId());
                    base.endElement();
                    return;
                }
            }
            else if (defaultValue is not null && buffer.isEmpty())
            {
                // Reached only when there is a default and no text. When text is present, the
                // default is ignored and the text is checked in a later branch.
                if (needToValidateConstraint)
                {
                    ValidationFailure fail = simpleType.validateContent(
                            defaultValue.getLexicalForm(), getNamespaceResolver(), getConfiguration().getConversionRules());
                    if (fail is not null)
                    {
						string message = "The default value " + 
							Err.wrap(defaultValue.getLexicalForm(), Err.VALUE)
							+ " for " + getContainingElementName() + " does not match the type "
							+  simpleType.getDescription() + ": " + fail.getMessage();
						fail.setMessage(message);
						fail.setSchemaType(simpleType);
						fail.setConstraintReference(2, "cvc-datatype-valid", "1");
						reportValidationError(fail, true, getContainingElementLocationId());
                        base.endElement();
                        return;
                    }
                }
                // The default goes through characters, so it also enters the buffer and reaches
                // the next receiver. It is not revalidated when needToValidateConstraint is false.
                characters(defaultValue.getLexicalForm(), Loc.NONE, 8);
            }
            else if (fixedValue is not null)
            {
                if (buffer.isEmpty())
                {
                    if (needToValidateConstraint)
                    {
                        ValidationFailure fail = simpleType.validateContent(
                                fixedValueLexicalForm, getNamespaceResolver(), getConfiguration().getConversionRules());
                        if (fail is not null)
                        {
							ValidationFailure f = new ValidationFailure("The fixed value " + 
								Err.wrap(fixedValueLexicalForm, Err.VALUE) + " for " + getContainingElementName()
								+ " does not match the type " + simpleType.getDescription() + ": " + fail.getMessage());
							f.setSchemaType(simpleType);
							f.setConstraintReference(2, "cvc-datatype-valid", "1");
							reportValidationError(f, true, getContainingElementLocationId());
                            base.endElement();
                            return;
                        }
                    }
                    // An empty element takes the fixed value as its content.
                    characters(fixedValueLexicalForm, Loc.NONE, 0);
                }
                else
                {
                    ValidationFailure fail = simpleType.validateContent(
                            buffer.toUnicodeString(), getNamespaceResolver(), getConfiguration().getConversionRules());
                    if (fail is not null)
                    {
                        ValidationFailure error = new ValidationFailure("The content " + Err.wrap(buffer.ToString(), Err.VALUE)
                            + " of " + getContainingElementName() + " does not match the required simple type. " + fail.getMessage());
                        error.setSchemaType(simpleType);
                        error.setConstraintReference(2, "cvc-datatype-valid", "1");
                        reportValidationError(error, true, getContainingElementLocationId());
                        base.endElement();
                        return;
                    }
                    // The fixed value is compared with the typed value, not with the raw text.
                    AtomicSequence value = simpleType.getTypedValue(
                            buffer.toUnicodeString(), getNamespaceResolver(), getConfiguration().getConversionRules());
                    if (!fixedValue.matches(value))
                    {
						ValidationFailure vf = new ValidationFailure("The content " + Err.wrap(buffer.ToString(), Err.VALUE)
							+ " of " + getContainingElementName() + " does not match the fixed value "
							+ Err.wrap(fixedValueLexicalForm, Err.VALUE));
						vf.setSchemaType(simpleType);
						vf.setConstraintReference(1, "cvc-elt", "5.2.2.2");
						reportValidationError(vf, true, getContainingElementLocationId());
                    }
                }
            }
            else
            {
				// Validate the string values of the content
				ConversionRules rules = getValidationContext();
                // With no default or fixed value, the buffered text is checked against the simple
                // type, using the validation context as the conversion rules.
                ValidationFailure fail = simpleType.validateContent(buffer.toUnicodeString(), getNamespaceResolver(), rules);
                if (fail is not null)
                {
					ValidationFailure error = new ValidationFailure("The content " + Err.wrap(buffer.ToString(), Err.VALUE)
						+ " of " + getContainingElementName() + " does not match the required simple type. " + fail.getMessage());
					error.setSchemaType(simpleType);
					error.setConstraintReference(2, "cvc-datatype-valid", "1");
					reportValidationError(error, true, getContainingElementLocationId());
                    base.endElement();
                    return;
                }
            }
            // Every path that does not return early closes the element here.
            base.endElement();
        }


    }
}
