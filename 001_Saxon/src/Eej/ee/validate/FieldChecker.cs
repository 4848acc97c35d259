using System;
using Saxon.Eej.ee.schema;
using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.@event;
using Saxon.Hej.expr.parser;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.validate
{
    /// <summary>
    /// A FieldChecker watches within the subtree rooted at an element selected by
    /// the selector xpath, testing whether any of the nodes selected by a field xpath
    /// have a matching value to be recorded in the ValidationKey.
    /// </summary>
    /// 
    /// <remarks>
    /// <para>A field watch is started when its parent selector node is triggered.</para>
    /// </remarks>
    public class FieldChecker : AbstractReceiver
    {
        /// <summary>
        /// Receives each field value found, together with the row and column it belongs to, so the
        /// key row can be assembled once the selected element ends.
        /// </summary>
        private readonly SelectorWatch parentWatch;

        private NamespaceResolver namespaceResolver;

        private readonly UnicodeBuilder buffer = new UnicodeBuilder();

        /// <summary>
        /// Shared with the parent selector and the sibling field checkers; this checker only ever
        /// writes into slot "column" through parentWatch.addFieldValue.
        /// </summary>
        private readonly AtomicSequence[] currentRow;

        private readonly int column;

        private readonly bool matchElements;

        private bool active;

        private bool nillableElement;

        private NodeName elementName;

        private SchemaType elementType;

        private Location textLocationId;

        /// <summary>
        /// Nesting depth relative to the node that started this checker. A value is taken only at
        /// depth 1, so text from any nested element is never added to the buffer.
        /// </summary>
        internal int depth;

        /// <summary>
        /// Create the FieldChecker
        /// </summary>
        /// <param name="parentWatch">The parent selector watch that triggers this checker. We add
        /// the matching value to the parent watch for later establishing the validation key.</param>
        /// <param name="selection">The field pattern</param>
        /// <param name="currentRow">The current row of the key that we are building.</param>
        /// <param name="column">The column to contain matching field values.</param>
        public FieldChecker(SelectorWatch parentWatch,
                            Pattern selection,
                            AtomicSequence[] currentRow,
                            int column)
        {
            this.parentWatch = parentWatch;
            this.currentRow = currentRow;
            this.column = column;
            matchElements = selection.getUType().overlaps(UType.ELEMENT);
        }

        public void setNamespaceResolver(NamespaceResolver resolver)
        {
            namespaceResolver = resolver;
        }

        /// <summary>Start of an element node. This includes elements
        /// that are roots of document fragments: these are notified
        /// using the same events as elements that appear natively
        /// within a document: the event stream looks the same, except that
        /// there is no startDocument/endDocument pair at the beginning and end.
        /// </summary>
        /// <param name="nameCode">the name of the element.</param>
        /// <param name="typeCode">the type annotation of the element.</param>
        /// <param name="attributes">The attributes of this element</param>
        /// <param name="namespaces">The in-scope namespaces of this element: generally this is all the
        /// in-scope namespaces, without relying on inheriting namespaces from parent elements.</param>
        /// <param name="location">An object providing information about the module, line, and column where the node originated</param>
        /// <param name="properties">Bit fields holding additional properties of the element</param>
        public override void startElement(NodeName nameCode, SchemaType typeCode, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties)
        {
            // Reset on every element so that a nil marker seen in an earlier element's text cannot
            // carry over to this one.
            nillableElement = false;
            if (matchElements)
            {
                // A second element start while depth is already above zero means the field element
                // has a child element. That breaks the identity-constraint rule, and it is
                // reported here rather than at endElement.
                if (depth > 0)
                {
                    // we know at least one more element is to follow, so generate the error now
                    ValidationFailure err =
                        new ValidationFailure("An element participating as a field in a constraint cannot have child elements");
                    err.setConstraintReference(1, "cvc-identity-constraint", "3");
                    throw err.makeException();
                }

                elementType = typeCode;
                elementName = nameCode;
                active = true;
                // Clear the text collected for an earlier field element before this one's content
                // starts arriving.
                buffer.clear();
            }
            depth++;
        }

        /// <summary>Notify selected attributes. 
        /// Attributes are notified in some arbitrary order before any child nodes.</summary>
        /// <param name="attribute">attribute node that was selected by the path expression.</param>
        /// <param name="locationId">An object providing information about the location of this instruction
        /// in the XPath expression or query or XSLT stylesheet.</param>
        public void notifySelectedAttribute(FleetingNode attribute, Location locationId)
        {
            AtomicSequence atomicVal;
            ConversionRules rules = getConfiguration().getConversionRules();
            SimpleType type = (SimpleType)attribute.getSchemaType();
            UnicodeString avalue = attribute.getUnicodeStringValue();
            // Untyped attributes are recorded as xs:untypedAtomic. Annotated attributes are
            // converted to their typed value.
            if (!type.Equals(BuiltInAtomicType.UNTYPED_ATOMIC))
            {
                try
                {
                    // QName and NOTATION values can only be resolved against the in-scope
                    // namespaces. If a value fails to convert, no field value is recorded, and the
                    // constraint is not failed at this point.
                    if (type.isNamespaceSensitive())
                    {
                        // need to use the localizing namespace context for the element to get the value.
                        try
                        {
                            atomicVal = type.getTypedValue(avalue, namespaceResolver, rules);
                        }
                        catch (ValidationException)
                        {
                            atomicVal = null;
                        }
                    }
                    else if (type.isAtomicType())
                    {
                        ConversionResult result;
                        // The lexical form is converted with the primitive type's converter. For
                        // example, a user type derived from xs:decimal is converted as xs:decimal,
                        // so "1.0" and "1" both become the same decimal value.
                        result = ((AtomicType)((AtomicType)type).getPrimitiveItemType()).getStringConverter(getConfiguration().getConversionRules()).convertString(avalue);
                        if (result is ValidationFailure)
                        {
                            atomicVal = null;
                        }
                        else
                        {
                            atomicVal = result.asAtomic();
                        }
                        if (type is UserAtomicType)
                        {
                            EnumerationFacetSet enumer = (EnumerationFacetSet)((UserAtomicType)type).getFacet(typeof(EnumerationFacetSet));
                            if (enumer != null)
                            {
                                // For enumerated types, the converted value is swapped for the
                                // single shared instance of the matching enumeration value.
                                // getSharedInstance also receives null when conversion failed.
                                atomicVal = enumer.getSharedInstance(atomicVal);
                            }
                        }
                    }
                    else
                    {
                        try
                        {
                            atomicVal = type.getTypedValue(avalue, namespaceResolver, rules);
                        }
                        catch (ValidationException)
                        {
                            atomicVal = null;
                        }
                    }
                }
                catch (XPathException err)
                {
                    // Conversion faults are re-raised as validation errors so that callers only
                    // need to handle ValidationException.
                    throw new ValidationException(err);
                }
                if (atomicVal != null)
                {
                    // Attributes cannot be nilled, so the nillable flag passed here is always
                    // false.
                    parentWatch.addFieldValue(currentRow, column, atomicVal, false, locationId);
                }
            }
            else
            {
                parentWatch.addFieldValue(currentRow, column, StringValue.makeUntypedAtomic(avalue), false, locationId);
            }
        }

        public override void characters(UnicodeString chars, Location locationId, int properties)
        {
            // Text is kept only while an element field is active and only at the field element's
            // own level.
            if (active && matchElements && depth == 1)
            {
                buffer.accept(chars);
            }

            // Option bit 512 is read from whichever text event came last, and that flag is what
            // endElement passes on as the nillable indicator.
            nillableElement = ReceiverOption.contains(properties, 512);
            textLocationId = locationId;
        }

        public override void endElement()
        {
            if (active && matchElements && depth == 1)
            {
                AtomicSequence atomicVal;
                SchemaType type = elementType;
                UnicodeString value = buffer.toUnicodeString();
                // With no annotation, or an xs:anySimpleType annotation, the text is recorded as
                // xs:untypedAtomic without further checking.
                if (type == null || type is AnySimpleType)
                {
                    atomicVal = StringValue.makeUntypedAtomic(value);
                }
                else
                {
                    SchemaType st = type;
                    if (type is ComplexType)
                    {
                        // For a complex type, only simple content has a typed value. Element-only
                        // or mixed content is rejected as a field.
                        if (((ComplexType)type).isSimpleContent())
                        {
                            st = ((ComplexType)type).getSimpleContentType();
                        }
                        else
                        {
                            ValidationFailure err = new ValidationFailure(
                                "The value of a field participating in an identity constraint must have a simple type, or a complex type with simple content. " +
                                    "Element " + elementName.getDisplayName() + " has type " + type.getDescription());
                            err.setConstraintReference(1, "cvc-identity-constraint", "3");
                            throw err.makeException();
                        }
                    }
                    // For xs:string the text is used exactly as written, with no conversion or
                    // whitespace normalisation.
                    if (st.getFingerprint() == StandardNames.XS_STRING)
                    {
                        atomicVal = StringValue.makeStringValue(buffer.ToString());
                    }
                    else if (((SimpleType)st).isNamespaceSensitive())
                    {
                        // need to use the localizing namespace context for the element to get the value.
                        try
                        {
                            atomicVal = ((SimpleType)st).getTypedValue(value, namespaceResolver, getConfiguration().getConversionRules());
                        }
                        catch (ValidationException)
                        {
                            atomicVal = null;
                        }
                    }
                    else if (st.isAtomicType())
                    {
                        ConversionResult result;
                        result = ((AtomicType)((AtomicType)st).getPrimitiveItemType()).getStringConverter(getConfiguration().getConversionRules()).convertString(value);
                        if (result is ValidationFailure)
                        {
                            atomicVal = null;
                        }
                        else
                        {
                            atomicVal = result.asAtomic();
                        }
                        if (st is UserAtomicType)
                        {
                            EnumerationFacetSet enumer = (EnumerationFacetSet)((UserAtomicType)st).getFacet(typeof(EnumerationFacetSet));
                            if (enumer != null)
                            {
                                atomicVal = enumer.getSharedInstance(atomicVal);
                            }
                        }
                    }
                    else
                    {
                        try
                        {
                            atomicVal = ((SimpleType)st).getTypedValue(value, namespaceResolver, getConfiguration().getConversionRules());
                        }
                        catch (ValidationException)
                        {
                            atomicVal = null;
                        }
                    }
                }
                // A value that failed conversion is left out, so the column stays unfilled for
                // this row.
                if (atomicVal != null)
                {
                    parentWatch.addFieldValue(currentRow, column, atomicVal, nillableElement, textLocationId);
                }
            }
            // Decremented for every element, including those that were not field matches, to keep
            // depth balanced with startElement.
            depth--;
        }

        /// <summary>
        /// After close, later element events cannot record a value.
        /// </summary>
        public override void close()
        {
            active = false;
        }

        public override bool usesTypeAnnotations()
        {
            return true;
        }
    }
}
