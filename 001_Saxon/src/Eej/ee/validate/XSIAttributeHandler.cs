using System;
using System.Collections.Generic;
using Saxon.Eej.config;
using Saxon.Eej.ee.schema;
using Saxon.Ejavax.xml.transform;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;
using StringTokenizer = Saxon.Ejava.util.StringTokenizer;

namespace Saxon.Eej.ee.validate
{
    /// <summary>
    /// Filter that reads xsi:schemaLocation, xsi:noNamespaceSchemaLocation, xsi:type and xsi:nil on
    /// each start tag, retypes those attributes, and passes the element on with the resulting type
    /// and nil state.
    /// </summary>
    public class XSIAttributeHandler : ValidatingFilter {
        
        /**
         * Create an XSIAttributeHandler
         *
         * @param out the next receiver in the pipeline; we expect the original attributes
         *            to be delivered as a single attribute map
         */
            
        public XSIAttributeHandler(ValidationStack @out) : base(@out)
        {
            namespacesEncountered = new HashSet<NamespaceUri>(10);
            schemaDocumentsRead = new Dictionary<NamespaceUri, Uri>(10);
            // Read here and again in setPipelineConfiguration, because the configuration may be
            // replaced after construction.
            useXsiSchemaLocation = getPipelineConfiguration().getParseOptions().isUseXsiSchemaLocation();
        }

        /**
         * Set the pipeline configuration
         *
         * @param pipe the pipeline configuration
         */
        public override void setPipelineConfiguration(PipelineConfiguration pipe) {
            base.setPipelineConfiguration(pipe);
            useXsiSchemaLocation = pipe.getParseOptions().isUseXsiSchemaLocation();
        }

        /**
         * Handle an element start event to process the "xsi" attributes
         *
         * @param elemName   the name of the element
         * @param type       the element's type annotation
         * @param attributes the element's attributes
         * @param namespaces the namespaces declared on this element
         * @param location   the location of this node (a dummy value is supplied if the location is unknown)
         * @throws XPathException if a failure occurs reading or implementing the instructions in the xsi: attributes
         */
        
        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties)
    {
        bool elemNilled = false;
        // Errors are collected per element; the list is cleared on every start tag and handed to
        // the next ValidationStack rather than reported here.
        xsiValidationErrors.Clear();
        SchemaType xsiType = null;

        bool foundXsi = false;
        // Quick scan so that elements without any xsi attribute keep their original attribute map
        // untouched.
        foreach (var xsiAtt in attributes) {
            if (xsiAtt.getNodeName().hasURI(NamespaceUri.SCHEMA_INSTANCE)) {
                foundXsi = true;
                break;
            }
        }

       AttributeMap newAttributes = attributes;
        if (foundXsi)
        {
            String typeAttribute = null;
            IList<AttributeInfo> attList = new List<AttributeInfo>(attributes.size());
            var locations = new Ejava.lang.StringBuilder();

            foreach (AttributeInfo att in attributes)
            {
                NodeName attName = att.getNodeName();
                SimpleType typeCode = att.getType();
                if (attName.hasURI(NamespaceUri.SCHEMA_INSTANCE))
                {
                    var value = att.getValue();
                    var fp = attName.obtainFingerprint(getNamePool());
                    switch (fp) {
                        case StandardNames.XSI_NO_NAMESPACE_SCHEMA_LOCATION:
                            typeCode = BuiltInAtomicType.ANY_URI;
                            if (useXsiSchemaLocation) {
                                // The no-namespace location is turned into a pair "marker
                                // location" so that both attributes can be parsed by the same
                                // pairwise tokenizer later.
                                locations.append(" " + NULL_NAMESPACE_MARKER + " ").append(value).append(" ");
                            }
                            break;
                        case StandardNames.XSI_SCHEMA_LOCATION:
                            typeCode = BuiltInListType.ANY_URIS;
                            if (useXsiSchemaLocation) {
                                locations.append(value);
                            }
                            break;
                        case StandardNames.XSI_TYPE:
                            typeCode = BuiltInAtomicType.QNAME;
                            typeAttribute = value;
                            break;
                        case StandardNames.XSI_NIL:
                            typeCode = BuiltInAtomicType.BOOLEAN;
                            break;
                    }
                    // Each xsi attribute is rebuilt with the type annotation chosen above; the
                    // value is unchanged.
                    attList.Add(new AttributeInfo(att.getNodeName(), typeCode, att.getValue(), att.getLocation(), att.getProperties()));
                } else {
                    attList.Add(att);
                }
            }

            // the xsi:schemaLocation and xsi:noNamespaceSchemaLocation must be processed before
            // xsi:type, as the latter may depend on the schema components that they define (such as user-defined types).

            if (!locations.isEmpty()) {
                // Must run before xsi:type is resolved, because loading schemas can replace the
                // schema used for the type lookup.
                processXsiSchemaLocation(locations.ToString(), location);
            }

            if (typeAttribute != null) {
                xsiType = processXsiType(typeAttribute, namespaces);
            }

            // Second pass over the attributes resolves xsi:type again against the possibly updated
            // schema and reads xsi:nil.
            foreach (AttributeInfo att in attributes) {
                NodeName attName = att.getNodeName();
                if (attName.hasURI(NamespaceUri.SCHEMA_INSTANCE)) {
                    var value = att.getValue();
                    var fp = attName.obtainFingerprint(getNamePool());
                    switch (fp) {
                        case StandardNames.XSI_TYPE:
                            xsiType = processXsiType(value, namespaces);
                            break;
                        case StandardNames.XSI_NIL:
                            elemNilled = processXsiNil(value);
                            break;
                    }
                }
            }
            newAttributes = SequenceTool.attributeMapFromList(attList);
        }

        // The nil flag and xsi errors only reach the next stage when it is a ValidationStack;
        // otherwise they are dropped.
        if (nextReceiver is ValidationStack) {
            ((ValidationStack) nextReceiver).setValidationContext(getValidationContext());
            ((ValidationStack) nextReceiver).setIsNilled(elemNilled);
            ((ValidationStack) nextReceiver).setXsiValidationErrors(xsiValidationErrors);
        }

        // Namespaces seen so far are recorded after the schema locations are processed, so a
        // location on an element counts against namespaces used only by earlier elements.
        namespacesEncountered.Add(elemName.getNamespaceUri());
        foreach (var att in attributes) {
            NamespaceUri attNamespace = att.getNodeName().getNamespaceUri();
            namespacesEncountered.Add(attNamespace);
        }

        getValidationContext().setXSIType(xsiType);
        nextReceiver.startElement(elemName, type, newAttributes, namespaces, location, properties);

    }


        /**
		 * Process the xsi:schemaLocation attribute, if there is one
		 *
		 * @param value   The value of the attribute
		 * @param locationId the location of the top-level document element, used
		 *                   in error reporting
		 * @throws XPathException if processing fails
		 */
    private void processXsiSchemaLocation(String value, Location locationId)
    {

    // Tokens come in pairs: namespace (or the null-namespace marker), then a document location.
    // For example, "urn:a a.xsd urn:b b.xsd" gives two pairs.
    StringTokenizer st = new StringTokenizer(value, " \t\n\r", false);
    NamespaceUri uri = null;
    IList<Source> sources = new List<Source>();
    while (st.hasMoreTokens()) {
        string s = st.nextToken();
        if (uri == null) {
            uri = s.Equals(NULL_NAMESPACE_MARKER) ? NamespaceUri.NULL : NamespaceUri.of(s);
        } else {
            bool isProblem = false;
            Uri schemaDocAddr = null;
            try {
                // Relative locations are resolved against the system id of the element's location.
                schemaDocAddr = ResolveURI.makeAbsolute(s, locationId.getSystemId());
            } catch (UriFormatException) {
                isProblem = true;
            }
            // A namespace already used in the instance may still name a document that the schema
            // already holds; only a new document triggers the check below.
            if (namespacesEncountered.Contains(uri)) {
                IList<string> existingSchemaLocations = MapUtils.Get(getValidationContext().getSchema()
                        .getTargetNamespaceMap(), uri);
                if (schemaDocAddr != null && (existingSchemaLocations == null || !existingSchemaLocations.Contains(schemaDocAddr.ToString()))) {
                    // Under XSD 1.1 the late location is silently ignored; under XSD 1.0 it is
                    // reported as a validation error.
                    if (getConfiguration().getXsdVersion() == Configuration.XSD11) {
                        isProblem = true;
                    } else {
                        String msg;
                        if (uri.Equals(NamespaceUri.NULL)) {
                            msg = "xsi:noNamespaceSchemaLocation cannot appear after the first no-namespace element or attribute";
                        } else {
                            msg = "xsi:schemaLocation namespace " + Err.wrap(uri.toUnicodeString()) +
                                  " has already appeared earlier in the instance document";
                        }
                        ValidationFailure err = new ValidationFailure(msg);
                        err.setConstraintReference(1, "schema-loc", "4");
                        reportValidationError(err, false, locationId);

                    }
                } else {
                    isProblem = true;
                }
            }
            if (!isProblem) {
                {
                    var schema = getValidationContext().getSchema();
                    // A namespace the schema already covers is skipped, so repeated hints do not
                    // reload it.
                    if (schema.includesTargetNamespace(uri)) {
                        // Ignore. We've probably been this way before.
                        uri = null;
                        continue;
                    }
                    int status = schema.getNamespaceStatus(uri);
                    // Only statuses 1 and 2 allow loading a schema for this namespace; any other
                    // status skips the pair.
                    if (status != 1 && status != 2) {
                        // we have already loaded/read a schema for this namespace
                        uri = null;
                        continue;
                    }
                    // A document already part of the schema is not loaded again.
                    if (!schema.includesSchemaLocation(schemaDocAddr.ToString())) {
                        sources.Add(new StreamSource(schemaDocAddr.ToString()));
                    }
                }
            }
            // Resetting uri starts the next pair.
            uri = null;
        }
    }

    // A namespace left without a location means the token count was odd.
    if (uri != null) {
        ValidationFailure err = new ValidationFailure("xsi:schemaLocation must contain an even number of URIs");
        reportValidationError(err, false, locationId);
    }

    if (sources.Count > 0) {
        SchemaCompiler compiler = new SchemaCompiler((EnterpriseConfiguration)getConfiguration());
        // New documents are compiled together with a copy of the current schema, and the result
        // replaces the schema in the validation context.
        PreparedSchema newSchema = compiler.loadSources(sources);
        getValidationContext().getSchema().copyTo(newSchema, compiler);
        compiler.recompile();
        getValidationContext().setSchema(newSchema);
    }
}

        /**
		 * Process the xsi:nil attribute, if there is one
		 *
		 * @param value The value of the attribute
		 * @return true if the attribute was found and was valid; false if it is absent
		 * @throws XPathException if an invalid value is found
		 */

    private bool processXsiNil(String value)
    {
        // Whitespace is trimmed before conversion, so " true " counts as true.
        ConversionResult val = StringConverter.StringToBoolean.INSTANCE.convertString(StringView.of(value).tidy());
        if (val is ValidationFailure) {
            ValidationFailure err = new ValidationFailure("The value of xsi:nil must be a boolean");
            xsiValidationErrors.Add(err);
        }
        // An invalid value is recorded as an error and gives false, so the element is not treated
        // as nilled.
        return val == BooleanValue.TRUE;
    }


    /**
     * Process the xsi:type attribute, if there is one
     *
     * @param value      The value of the attribute
     * @param nsResolver A namespace resolver used to resolve any prefix in the value. This
     *                   should ideally be the namespaces on the relevant element, but we currently use
     *                   the namespaces on the start tag
     * @return the selected type
     * @throws XPathException if an invalid value is found
     */
    private SchemaType processXsiType(String value, NamespaceResolver nsResolver) {
        try {
            StructuredQName typeName =
                    StructuredQName.fromLexicalQName(value, true, 0, nsResolver);
            SchemaType requiredType = getValidationContext().getSchema().getSchemaType(typeName);
            if (requiredType == null) {
                ValidationFailure err = new ValidationFailure(
                        "Unknown type " + Err.wrap(value) + " specified in xsi:type attribute");
                err.setConstraintReference(1, "cvc-elt", "4.2");
                xsiValidationErrors.Add(err);
            } else if (requiredType is ComplexType && ((ComplexType)requiredType).isAbstract()) {
                ValidationFailure err = new ValidationFailure(
                        "Type " + Err.wrap(value) + " specified in xsi:type attribute is abstract");
                err.setConstraintReference(1, "cvc-type", "2");
                xsiValidationErrors.Add(err);
            } else {
                // The type is returned only when it is known and is not an abstract complex type;
                // every failure records an error and gives null.
                return requiredType;
            }
        } catch (XPathException err) {
            ValidationFailure vf = new ValidationFailure("Invalid QName " + Err.wrap(value)
                                                         + " specified in xsi:type attribute: " + err.Message);
            vf.setConstraintReference(1, "cvc-elt", "4.1");
            xsiValidationErrors.Add(vf);
        }
        return null;
    }

    /**
	 * Handle an endDocument event
	 */

    public override void  endDocument()
    {
        base.endDocument();
        reportIfInvalid();
    }
        
        /// <summary>
        /// Separator value put in place of a namespace to mark a no-namespace location; it is
        /// compared by exact token match.
        /// </summary>
        private static readonly string NULL_NAMESPACE_MARKER = "\u001F"; // control-character unlikely to occur in a URI

	    private bool useXsiSchemaLocation;
	    private readonly ICollection<NamespaceUri> namespacesEncountered;
	    private readonly IDictionary<NamespaceUri, Uri> schemaDocumentsRead;
	    private readonly IList<ValidationFailure> xsiValidationErrors = new List<ValidationFailure>(4);
    }
}
