/*
 * Validates XML instance documents against one compiled schema. Setters only store options in
 * fields; they take effect when getReceiver builds a validating pipeline, so they must be called
 * before validate. validate streams one source through that pipeline into the destination, or into
 * a Sink when none is set, and then always ends reporting on the invalidity handler.
 * validateMultiple hands all sources and the thread count to a parallel helper, gathers the report
 * nodes in a locked ReportList, and copies them into one combined report. Supplied parameters are
 * kept as grounded values and are converted against the schema's declared global parameters each
 * time a pipeline is built.
 */
#nullable enable

using System;
using System.Collections;
using System.Collections.Generic;
using Saxon.Eej.config;
using Saxon.Eej.ee.schema;
using Saxon.Eej.ee.validate;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.serialize;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Impl.Helpers;
using QName = Saxon.Api.QName;
using XdmValue = Saxon.Api.XdmValue;
using XdmNode = Saxon.Api.XdmNode;
using SaxonApiException = Saxon.Api.SaxonApiException;
using HostLanguage = Saxon.Api.HostLanguage;
using Runtime = Saxon.Ejava.lang.Runtime;
using IllegalStateException = Saxon.Ejava.lang.IllegalStateException;
using Objects = Saxon.Ejava.util.Objects;

namespace Saxon.Eej.ee.s9api
{
    internal class SchemaValidatorImpl : SchemaValidator
    {
        private readonly Processor processor;
        private readonly XsdSchema schema;
        private bool lax = false;
        private InvalidityHandler? invalidityHandler;
        private Destination? destination;
        private QName? documentElementName;
        private SchemaType? documentElementType;
        private bool useXsiSchemaLocation;
        private readonly GlobalParameterSet suppliedParams = new GlobalParameterSet();
        /// <summary>
        /// Defaults to the processor count; validateMultiple overwrites this field with 1 when
        /// multithreading is disabled or the value is below 1, and that value stays for later
        /// calls.
        /// </summary>
        private int threadCount = Runtime.getRuntime().availableProcessors();
        private bool expandAttributeDefaults = true;
        private bool keepStatistics;

        internal SchemaValidatorImpl(Processor processor, XsdSchema schema)
        {
            this.processor = Objects.requireNonNull(processor);
            this.schema = Objects.requireNonNull(schema);
            // Both the xsi:schemaLocation setting and the default invalidity handler come from the
            // processor's configuration, so validation errors go to its error reporter until
            // another handler is installed.
            useXsiSchemaLocation = processor.getConfigurationProperty<bool>(Feature<bool>.USE_XSI_SCHEMA_LOCATION);
            invalidityHandler = new InvalidityHandlerWrappingErrorReporter(processor.getUnderlyingConfiguration().makeErrorReporter());
        }

        internal override XsdSchema getSchema()
        {
            return this.schema;
        }

        public override void setLax(bool lax)
        {
            this.lax = lax;
        }

        public override bool isLax()
        {
            return lax;
        }

        public override void setValidityReporting(Destination? destination)
        {
            // Replaces any handler set earlier with a fresh report generator from the
            // configuration; the cast throws unless that generator is an
            // InvalidityReportGeneratorEE, and a null destination is passed on unchanged.
            invalidityHandler = processor.getUnderlyingConfiguration().createValidityReporter();
            ((InvalidityReportGeneratorEE)invalidityHandler).setDestination(destination);
        }

        public override InvalidityHandler getInvalidityHandler()
        {
            return invalidityHandler;
        }

        public override void setInvalidityHandler(InvalidityHandler handler)
        {
            this.invalidityHandler = handler;
        }

        public override void setCollectStatistics(bool collect)
        {
        }

        public override bool isCollectStatistics()
        {
            return this.keepStatistics;
        }

        public override void reportValidationStatistics(Destination destination)
        {
        }

        public override void setUseXsiSchemaLocation(bool recognize)
        {
            useXsiSchemaLocation = recognize;
        }

        public override bool isUseXsiSchemaLocation()
        {
            return useXsiSchemaLocation;
        }

        public override void setDestination(Destination destination)
        {
            this.destination = destination;
        }

        public override Destination getDestination()
        {
            return destination;
        }

        public override void setDocumentElementName(QName name)
        {
            documentElementName = name;
        }

        public override QName getDocumentElementName()
        {
            return documentElementName;
        }

        public override void setDocumentElementTypeName(QName name)
        {
            StructuredQName n = name.GetStructuredQName();
            // The name is resolved against the schema at once, so an unknown type fails here with
            // SaxonApiException; the field is overwritten before the check, so after a failure it
            // is null.
            documentElementType = schema.getUnderlyingSchema().getSchemaType(n);
            if (documentElementType == null)
            {
                throw new SaxonApiException("Unknown type " + name.ClarkName);
            }
        }

        public override QName getDocumentElementTypeName()
        {
            // Rebuilds the name from the stored type, so it returns the type's own qualified name,
            // or null when no type has been set.
            return documentElementType==null ? null : new QName(documentElementType.getStructuredQName());
        }

        protected internal override SchemaType getDocumentElementType()
        {
            return documentElementType;
        }

        public override void setExpandAttributeDefaults(bool expand)
        {
            expandAttributeDefaults = expand;
        }

        public override bool isExpandAttributeDefaults()
        {
            return expandAttributeDefaults;
        }

        public override void setParameter(QName name, XdmValue value)
        {
            try
            {
                // The value is materialized when it is set, so later changes to the supplied
                // sequence do not matter; a null value is stored as null, and getParameter then
                // returns null.
                suppliedParams.put(name.GetStructuredQName(), value == null ? null : value.Unwrap().materialize());
            }
            catch (XPathException e)
            {
                throw new SaxonApiException(e);
            }
        }

        public override XdmValue getParameter(QName name)
        {
            GroundedValue v = suppliedParams.get(name.GetStructuredQName());
            return v == null ? null : XdmValue.Wrap(v);
        }

        public override ValidationParams getValidationParameters()
        {
            try
            {
                // The cast requires the underlying schema to be a PreparedSchema; conversion
                // errors surface as SaxonApiException.
                return convertParams(suppliedParams, ((PreparedSchema)schema.getUnderlyingSchema()).getGlobalParams());
            }
            catch (XPathException e)
            {
                throw new SaxonApiException(e);
            }
        }

        public void setThreadCount(int tc) {
            threadCount = tc;
        }

        /// <summary>
        /// Validate multiple source documents, using up to the configured number of threads,
        /// and combine the resulting validation reports into a single report document.
        /// </summary>
        /// <param name="sources"></param>
        public override void validateMultiple(IEnumerable<Saxon.Ejavax.xml.transform.Source> sources)
        {
            var config = (EnterpriseConfiguration)processor.getUnderlyingConfiguration();
            if (!config.getBooleanProperty(Feature<bool>.ALLOW_MULTITHREADING))
            {
                threadCount = 1;
            }
            if (threadCount < 1) {
                threadCount = 1;
            }
            // Multiple documents cannot share one externally set destination, so this check throws
            // before any document is read.
            if (this.destination != null) {
                throw new IllegalStateException("Cannot validate multiple documents when destination is set externally");
            }
            Destination? reportDestination = null;
            var validationReports = new ReportList();
            // The combined report is written only when the handler is an
            // InvalidityReportGeneratorEE with a destination; in any other case the reports are
            // collected but not output.
            if (invalidityHandler is InvalidityReportGeneratorEE)
            {
                reportDestination = ((InvalidityReportGeneratorEE)invalidityHandler).getDestination();
            }
            // All documents are validated before any output is written, so the combined report is
            // produced only after the helper returns.
            doParallelValidation(sources, config, validationReports);
            Location loc = Loc.NONE;
            if (reportDestination != null) {
                Receiver receiver = reportDestination.getReceiver(config.makePipelineConfiguration(), config.obtainDefaultSerializationProperties());
                try {
                    receiver.open();
                    receiver.startDocument(0);
                    // The root is a single validation-reports element with REPORT_NS as its
                    // default namespace; each report's children are copied under it in the order
                    // the worker threads added them.
                    receiver.startElement(new FingerprintedQName("", InvalidityReportGenerator.REPORT_NS, "validation-reports"), Untyped.INSTANCE, EmptyAttributeMap.INSTANCE, NamespaceMap.of("", InvalidityReportGenerator.REPORT_NS), loc, 0);
                    foreach (XdmNode report in validationReports)
                    {
                        foreach (XdmNode child in report.Children())
                        {
                            ((NodeInfo)child.Unwrap()).copy(receiver, 0, loc);
                        }
                    }
                    receiver.endElement();
                    receiver.endDocument();
                    receiver.close();
                }
                catch (XPathException e)
                {
                    // Errors while writing the combined report are printed to the error stream and
                    // not rethrown, so the caller gets no exception.
                    Console.Error.WriteLine(e);
                }
            }
        }

        /// <summary>
        /// add takes a lock so several worker threads can append at once; enumeration takes no
        /// lock, so it is only done after every add has finished, as validateMultiple does.
        /// </summary>
        public class ReportList : IEnumerable<XdmNode>
        {

            private readonly IList<XdmNode> backing = new List<XdmNode>();

            public void add(XdmNode node)
            {
                lock (this)
                {
                    backing.Add(node);
                }
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            /// <inheritdoc />
            public IEnumerator<XdmNode> GetEnumerator()
            {
                return backing.GetEnumerator();
            }
        }

        private void doParallelValidation(IEnumerable<Saxon.Ejavax.xml.transform.Source> sources,
            EnterpriseConfiguration config,
            ReportList reportDocs)
        {
            // The helper receives the current invalidity handler and the already clamped thread
            // count, and fills reportDocs with one report node per source.
            Saxon.Impl.Parallel.Validation.ValidateMultiple(processor, this.schema, sources, invalidityHandler, reportDocs, threadCount);
        }

        public override void validate(Saxon.Ejavax.xml.transform.Source source)
        {
            Configuration config = processor.getUnderlyingConfiguration();
            // The pipeline is built outside the try block, so failures while building it, such as
            // parameter conversion errors, reach the caller directly.
            Receiver receiver = getReceiver(config, source.getSystemId());

            try
            {
                if (invalidityHandler is InvalidityReportGenerator)
                {
                    ((InvalidityReportGenerator)invalidityHandler).setXsdVersion(
                                config.getXsdVersion() == Configuration.XSD11 ? "1.1" : "1.0");
                }

                ParseOptions options = new ParseOptions().withSchema(schema.getUnderlyingSchema());
                Sender.send(source, receiver, options);
            }
            catch (QuitParsingException)
            {
                // no action
            }
            catch (XPathException e)
            {
                // QuitParsingException, caught above, ends validation quietly; any other
                // XPathException is wrapped for the API caller.
                throw new SaxonApiException(e);
            }
            finally
            {
                if (invalidityHandler != null)
                {
                    try {
                        // endReporting runs even when validation threw, so the report is always
                        // closed; an XPathException it raises is dropped so the first error is the
                        // one the caller sees.
                        invalidityHandler.endReporting();
                    }
                    catch (XPathException)
                    {
                        // no action
                    }
                }
            }
        }

        protected internal ValidationParams convertParams(GlobalParameterSet suppliedParams,
                                                 ICollection<GlobalParam> declaredParams) {
            var vParams = new ValidationParams();
            var c = new Controller(processor.getUnderlyingConfiguration());
            XPathContext context = c.newXPathContext();

            foreach (GlobalParam p in declaredParams)
            {
                // Each declared parameter is looked up by name and converted to its required type.
                // Supplied values with no matching declaration are ignored, and declared
                // parameters that get no value are left out of the result.
                GroundedValue value = suppliedParams.convertParameterValue(p.getVariableQName(), p.getRequiredType(), 31, context);
                if (value != null)
                {
                    MapUtils.Put<StructuredQName, Sequence>(vParams, p.getVariableQName(), value);
                }
            }
            return vParams;
        }

        /// <summary>
        /// Get destination for validated results (that is, the document after adding
        /// default attributes and typed values).
        /// </summary>
        /// <param name="pipe"> Only the Configuration of this PipelineConfiguration is used</param>
        /// <param name="params"> This parameter is ignored</param>
        /// <returns></returns>
        public override Receiver getReceiver(PipelineConfiguration pipe, SerializationProperties @params) {
            // The serialization properties are ignored and the system ID is null, so relative URIs
            // in the instance cannot be resolved through this overload.
            return getReceiver(pipe.getConfiguration(), null);
        }

        /// <summary>
        /// Get destination for validated results (that is, the document after adding
        /// default attributes and typed values).
        /// </summary>
        /// <param name="config">The Saxon Configuration, incl. other preset parameters to be used in the validation. This parameter is used rather than the Configuration associated with the API's schema validator.</param>
        /// <param name="systemId">The system ID that will be used to identify the source of the input instance document; used to resolve relative URIs in the instance document. This may be null.</param>
        /// <returns></returns>
        private Receiver getReceiver(Configuration config, string? systemId)
        {

            // A new Controller and PackageData are made on every call; the package takes the
            // schema's local license ID and is marked schema-aware, as the executable is.
            Controller controller = new Controller(config);
            Executable exec = controller.getExecutable();
            PackageData pd = new PackageData(config);
            pd.setLocalLicenseId(((PreparedSchema)schema.getUnderlyingSchema()).getLocalLicenseId());
            pd.setSchemaAware(true);

            exec.setTopLevelPackage(pd);
            exec.setSchemaAware(true);
            PipelineConfiguration pipe = controller.makePipelineConfiguration();
            pipe.setUseXsiSchemaLocation(useXsiSchemaLocation);
            pipe.setHostLanguage(HostLanguage.XML_SCHEMA);
            // Lax mode maps to Validation.LAX and anything else to STRICT; no element is
            // space-stripped, and the top-level type may be null, which leaves it unconstrained.
            ParseOptions options = pipe.getParseOptions()
                .withCheckEntityReferences(true)
                .withExpandAttributeDefaults(expandAttributeDefaults)
                .withSchemaValidationMode(lax ? Validation.LAX : Validation.STRICT)
                .withSpaceStrippingRule(NoElementsSpaceStrippingRule.INSTANCE)
                .withTopLevelType(documentElementType)
                .withInvalidityHandler(invalidityHandler);
            if (documentElementName != null)
            {
                // The stored QName is split into prefix, namespace URI and local name to form the
                // required top-level element name.
                options = options.withTopLevelElement(new StructuredQName(documentElementName.Prefix,
                                                                          documentElementName.NamespaceUri,
                                                                          documentElementName.LocalName));
            }
            try
            {
                options = options.withValidationParams(convertParams(suppliedParams, ((PreparedSchema)schema.getUnderlyingSchema()).getGlobalParams()));
            }
            catch (XPathException e)
            {
                throw new SaxonApiException(e);
            }
            options = options.withCheckEntityReferences(true);
            pipe.setParseOptions(options);
            Receiver destinationRec;
            if (destination != null)
            {
                destinationRec = destination.getReceiver(pipe, config.obtainDefaultSerializationProperties());
            }
            else
            {
                // With no destination set, the validated output goes to a Sink and only the
                // invalidity reports remain.
                destinationRec = new Sink(pipe);
            }
            destinationRec.setPipelineConfiguration(pipe);
            // The document validator sits in front of destinationRec, so callers push events into
            // it and validated events flow on to the destination.
            return this.schema.getUnderlyingSchema().getDocumentValidator(destinationRec, systemId, options, null);
        }

        public override void close()
        {
            // The destination is closed once and the field cleared, so a second close does nothing
            // and validateMultiple no longer sees an external destination.
            if (destination != null)
            {
                destination.close();
                destination = null;
            }
        }
    }
}
