namespace Saxon.Hej.lib
{
    using System.IO;
    using Saxon.Ejavax.xml.transform;
    using Saxon.Ejavax.xml.transform.stream;
    using Saxon.Hej.om;
    using Saxon.Hej.type;

    /// <summary>
    /// Options for parsing a source document and for validating it against a schema. Immutable: each
    /// withX method returns a copy with one option changed.
    /// </summary>
    public class ParseOptions
    {
        private int schemaValidation = Validation.DEFAULT;
        private int dtdValidation = Validation.DEFAULT;
        private StructuredQName topLevelElement;
        private SchemaType topLevelType;
        private ErrorReporter errorReporter;
        private bool expandAttributeDefaults = true;
        private bool checkEntityReferences;
        private bool continueAfterValidationErrors;
        private bool addCommentsAfterValidationErrors;
        private bool useXsiSchemaLocation = true;
        private bool xIncludeAware;
        private bool pleaseClose;
        private int validationErrorLimit = int.MaxValue;
        private SpaceStrippingRule spaceStrippingRule;
        private InvalidityHandler invalidityHandler;
        private ValidationParams validationParams;
        private Schema schema;
        private ValidationStatisticsRecipient validationStatisticsRecipient;
        private System.Collections.Generic.ISet<expr.accum.Accumulator> applicableAccumulators;

        private ParseOptions copy() => (ParseOptions)MemberwiseClone();

        /// <summary>A Validation code; DEFAULT if none was chosen.</summary>
        public int getSchemaValidationMode() => schemaValidation;

        public ParseOptions withApplicableAccumulators(System.Collections.Generic.ISet<expr.accum.Accumulator> accumulators)
        {
            ParseOptions p = copy();
            p.applicableAccumulators = accumulators;
            return p;
        }

        public ParseOptions withSchemaValidationMode(int mode)
        {
            ParseOptions p = copy();
            p.schemaValidation = mode;
            return p;
        }

        /// <summary>Validation.STRICT if documents are to be validated against their DTD, else another Validation code.</summary>
        public int getDTDValidationMode() => dtdValidation;

        public ParseOptions withDTDValidationMode(int mode)
        {
            ParseOptions p = copy();
            p.dtdValidation = mode;
            return p;
        }

        /// <summary>The name the validated document element (or the validated element) must have; null if any will do.</summary>
        public StructuredQName getTopLevelElement() => topLevelElement;

        public ParseOptions withTopLevelElement(StructuredQName name)
        {
            ParseOptions p = copy();
            p.topLevelElement = name;
            return p;
        }

        /// <summary>The type the validated top-level element must have; null if it is found from the element declaration.</summary>
        public SchemaType getTopLevelType() => topLevelType;

        public ParseOptions withTopLevelType(SchemaType type)
        {
            ParseOptions p = copy();
            p.topLevelType = type;
            return p;
        }

        /// <summary>The reporter of parsing and validation errors; null to use the default.</summary>
        public ErrorReporter getErrorReporter() => errorReporter;

        public ParseOptions withErrorReporter(ErrorReporter reporter)
        {
            ParseOptions p = copy();
            p.errorReporter = reporter;
            return p;
        }

        /// <summary>True (the default) if default and fixed attribute values from the schema or DTD are added to the document.</summary>
        public bool isExpandAttributeDefaults() => expandAttributeDefaults;

        public ParseOptions withExpandAttributeDefaults(bool expand)
        {
            ParseOptions p = copy();
            p.expandAttributeDefaults = expand;
            return p;
        }

        /// <summary>True if validation checks that ENTITY and ENTITIES values name unparsed entities declared in the DTD.</summary>
        public bool isCheckEntityReferences() => checkEntityReferences;

        public ParseOptions withCheckEntityReferences(bool check)
        {
            ParseOptions p = copy();
            p.checkEntityReferences = check;
            return p;
        }

        /// <summary>True if validation goes on after an invalidity, to report all of them.</summary>
        public bool isContinueAfterValidationErrors() => continueAfterValidationErrors;

        public ParseOptions withContinueAfterValidationErrors(bool keepGoing)
        {
            ParseOptions p = copy();
            p.continueAfterValidationErrors = keepGoing;
            return p;
        }

        /// <summary>True if a comment describing each validation error is written into the validated output.</summary>
        public bool isAddCommentsAfterValidationErrors() => addCommentsAfterValidationErrors;

        public ParseOptions withAddCommentsAfterValidationErrors(bool add)
        {
            ParseOptions p = copy();
            p.addCommentsAfterValidationErrors = add;
            return p;
        }

        /// <summary>True (the default) if xsi:schemaLocation and xsi:noNamespaceSchemaLocation attributes load schema documents.</summary>
        public bool isUseXsiSchemaLocation() => useXsiSchemaLocation;

        public ParseOptions withUseXsiSchemaLocation(bool use)
        {
            ParseOptions p = copy();
            p.useXsiSchemaLocation = use;
            return p;
        }

        /// <summary>True if XInclude directives are to be processed.</summary>
        public bool isXIncludeAware() => xIncludeAware;

        public ParseOptions withXIncludeAware(bool aware)
        {
            ParseOptions p = copy();
            p.xIncludeAware = aware;
            return p;
        }

        /// <summary>True if the stream or reader of the source is to be closed once it has been read.</summary>
        public bool isPleaseCloseAfterUse() => pleaseClose;

        /// <summary>The number of validation errors after which validation stops; unlimited by default.</summary>
        public int getValidationErrorLimit() => validationErrorLimit;

        /// <summary>The rule for removing whitespace text when the document is built; null to use the configuration's rule.</summary>
        public SpaceStrippingRule getSpaceStrippingRule() => spaceStrippingRule;

        public ParseOptions withSpaceStrippingRule(SpaceStrippingRule rule)
        {
            ParseOptions p = copy();
            p.spaceStrippingRule = rule;
            return p;
        }

        /// <summary>The handler of validation errors; null to report them through the error reporter.</summary>
        public InvalidityHandler getInvalidityHandler() => invalidityHandler;

        public ParseOptions withInvalidityHandler(InvalidityHandler handler)
        {
            ParseOptions p = copy();
            p.invalidityHandler = handler;
            return p;
        }

        /// <summary>The values of the schema's parameters for this validation; null if none were supplied.</summary>
        public ValidationParams getValidationParams() => validationParams;

        public ParseOptions withValidationParams(ValidationParams validationParams)
        {
            ParseOptions p = copy();
            p.validationParams = validationParams;
            return p;
        }

        /// <summary>The schema to validate against; null to use the schema components loaded in the configuration.</summary>
        public Schema getSchema() => schema;

        public ParseOptions withSchema(Schema schema)
        {
            ParseOptions p = copy();
            p.schema = schema;
            return p;
        }

        /// <summary>The recipient of the counts of schema components used in validation; null if none are kept.</summary>
        public ValidationStatisticsRecipient getValidationStatisticsRecipient() => validationStatisticsRecipient;

        /// <summary>Close the input stream or reader of a StreamSource; other sources are left as they are.</summary>
        public static void close(Source source)
        {
            if (source is StreamSource ss)
            {
                Stream s = ss.getInputStream();
                s?.Close();
                TextReader r = ss.getReader();
                r?.Close();
            }
        }
    }
}
