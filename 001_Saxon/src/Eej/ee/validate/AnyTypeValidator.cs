using System;
using Saxon.Hej.@event;
using System.Linq;

namespace Saxon.Eej.ee.validate
{
    /**
     * Validator for content of type xs:anyType. Child elements are validated laxly; if the element
     * declaration defines a fixed or default value, the character content is checked against the
     * fixed value, or the default value is supplied when the element is empty.
     */

    public class AnyTypeValidator : LaxValidator
    {
        /// <summary>
        /// Lexical form of the declaration's fixed value. Null when there is no declaration or no
        /// fixed value.
        /// </summary>
        internal Hej.str.UnicodeString fixedValue;
        internal Hej.str.UnicodeString defaultValue;
        /// <summary>
        /// Set on the first child element. A default value is supplied only when there are no child
        /// elements.
        /// </summary>
        internal bool foundChildren;
        /// <summary>
        /// Character content is collected only when there is a fixed or default value to compare or
        /// apply. Otherwise it stays null.
        /// </summary>
        internal Hej.str.UnicodeBuilder buffer;

        /**
         * Create an AnyTypeValidator for a complex type with any content
         *
         * @param next      the next receiver to which events are passed, after validation
         */

        public AnyTypeValidator(/*@NotNull*/ Hej.@event.Receiver next) : base(next)
        {
        }

        /**
         * Create an AnyTypeValidator for an element whose declaration may define a fixed or default value.
         * The content is checked against the fixed value, if there is one.
         * @param elementDecl the element declaration (may be null)
         * @param next      the next receiver to which events are passed, after validation
         */
        public AnyTypeValidator(Eej.ee.schema.ElementDecl elementDecl, /*@NotNull*/ Hej.@event.Receiver next) : base(next)
        {
            if (elementDecl != null)
            {  // can be null if this content is the descendant of a non-validated element
                Hej.om.AtomicSequence fixedSequence = elementDecl.getFixedValue();
                if (fixedSequence != null)
                {
                    // A fixed value is compared as a string, so the content must match its lexical
                    // form exactly.
                    this.fixedValue = ((Hej.value.AtomicValue)fixedSequence).getUnicodeStringValue();
                }
                this.defaultValue = elementDecl.getDefaultValueLexicalForm();
            }
        }

        /**
         * Notify the start of an element
         *
         * @param elemName   the name of the element
         * @param type       may be supplied if validation was performed by the sender, otherwise may be null
         * @param attributes   provides access to the attributes of the element
         * @param namespaces   The in-scope namespaces for the element
         * @param location   provides information such as line number and system ID.
         * @throws Hej.trans.XPathException
         */
        /*@Override*/
        public override void startElement(Hej.om.NodeName elemName, Hej.type.SchemaType type,
            /*@NotNull*/ Hej.om.AttributeMap attributes, /*@NotNull*/ Hej.om.NamespaceMap namespaces, Hej.s9api.Location location, int properties)
        {
            // Once this element is locally invalid, its children are skipped and annotated as
            // xs:anyType.
            if (locallyInvalid)
            {
                childValidator = new SkipValidator(nextReceiver);
                nextReceiver.startElement(elemName, Hej.type.AnyType.INSTANCE, attributes, namespaces, location, properties);
            }
            else
            {
                // Any child element breaks the fixed-content rule, because a fixed value allows
                // character content only.
                if (fixedValue != null)
                {
                    Hej.type.ValidationFailure err =
                            new Hej.type.ValidationFailure("Element " + Hej.trans.Err.wrap(elemName.getDisplayName(), Hej.trans.Err.ELEMENT) +
                                    " cannot appear here, because the containing " + getContainingElementName() + " element has fixed content");
                    err.setConstraintReference(1, "cvc-elt", "5.2.2.1");
                    err.setSchemaType(getSchemaType());
                    reportValidationError(err, true, location);
                }
                foundChildren = true;
                base.startElement(elemName, type, attributes, namespaces, location, properties);
            }
        }

        /*@Override*/
        public override void characters(Hej.str.UnicodeString chars, Hej.s9api.Location locationId, int properties)
        {
            if (fixedValue != null || defaultValue != null)
            {
                if (buffer == null)
                {
                    buffer = new Hej.str.UnicodeBuilder();
                }
                // Text is collected before being passed on, so endElement can see the whole
                // character content.
                buffer.accept(chars);
            }
            base.characters(chars, locationId, properties);
        }

        /*@Override*/
        public override void endElement()
        {
            if (fixedValue != null)
            {
                if (buffer == null || buffer.isEmpty())  // element has no character content
                {
                    // Empty content takes the fixed value. Calling characters also passes it
                    // downstream and appends it to the buffer.
                    characters(fixedValue, Hej.expr.parser.Loc.NONE, ReceiverOption.NONE);
                }
                else if (!buffer.toUnicodeString().Equals(fixedValue))
                {
                    Hej.type.ValidationFailure err =
                            new Hej.type.ValidationFailure("The content of " + getContainingElementName() +
                                    " differs from the fixed value defined in the schema. Fixed value is " +
                                    Hej.trans.Err.wrap(fixedValue, Hej.trans.Err.VALUE) + ", actual value is " + Hej.trans.Err.wrap(buffer.ToString(), Hej.trans.Err.VALUE));
                    err.setConstraintReference(1, "cvc-elt", "5.2.2.2");
                    err.setSchemaType(getSchemaType());
                    reportValidationError(err, true, getContainingElementLocationId());
                }
            }
            // If a fixed value was just written into the buffer, this check finds it non-empty. A
            // default is then never added on top of it.
            if (defaultValue != null && !foundChildren && !isNilled())
            {
                if (buffer == null || buffer.isEmpty())  // element has no character content
                {
                    characters(defaultValue, Hej.expr.parser.Loc.NONE, ReceiverOption.NONE);
                }
            }
            base.endElement();
        }
    }

}
