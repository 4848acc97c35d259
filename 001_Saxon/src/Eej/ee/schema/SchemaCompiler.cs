using Saxon.Ejava.util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Saxon.Ejavax.xml.transform;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Ejava.lang;

using Saxon.Eej.ee.schema.sdoc;
using Saxon.Eej.ee;
using Saxon.Eej.ee.schema.fsa;
using Saxon.Eej.config;

using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.value;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.functions;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Impl.Helpers;
using Saxon.Hej.trace;

namespace Saxon.Eej.ee.schema
{
    /// <summary>
    /// Drives one schema compilation. It tracks which documents are being read or have been read,
    /// collects substitution group members, and schedules content-model automata to be built and
    /// then checked against their base types. It holds mutable state, so one instance serves one
    /// compilation at a time.
    /// </summary>
    public class SchemaCompiler
    {
        private readonly EnterpriseConfiguration config;
        private PreparedSchema preparedSchema;
        private int[] occurrenceLimits;
        /// <summary>
        /// Keyed by system id plus "##" plus target namespace. The same document included into
        /// different namespaces, as chameleon includes do, is therefore cached separately.
        /// </summary>
        private readonly Dictionary<string, XSDSchemaElement> documentsAlreadyRead = new(10);
        private readonly HashSet<string> documentsBeingRead = new(10);
        private readonly ISet<string> componentsReportedMissing = new HashSet<string>();
        private SchemaURIResolver schemaURIResolver;
        private ErrorReporter errorReporter;
        private Dictionary<IdentityConstraintReference, SchemaType> identityConstraintsAwaitingTypeChecking;
        private int errorCount = 0;
        private int xsdVersion;
        private readonly bool allowDanglingReferences;
        private PipelineConfiguration pipelineConfiguration;
        private readonly ISet<CompiledComplexType> scheduledForAutomaton = new HashSet<CompiledComplexType>();
        /// <summary>
        /// Each entry is a two-element array of base then derived type. Arrays use reference
        /// equality, so scheduling the same pair twice adds two entries and checks that pair twice.
        /// </summary>
        private readonly ISet<CompiledComplexType[]> scheduledForAutomatonCheck = new HashSet<CompiledComplexType[]>();
        private SchemaDocumentTransformer chameleonTransformer;
        private SchemaDocumentTransformer overrideTransformer;

        public SchemaCompiler(EnterpriseConfiguration config)
        {
            this.config = config;
            errorReporter = config.makeErrorReporter();
            schemaURIResolver = config.getSchemaURIResolver();
            occurrenceLimits = config.getOccurrenceLimits();
            allowDanglingReferences = config.getBooleanProperty(Feature<bool>.ALLOW_UNRESOLVED_SCHEMA_COMPONENTS);
            xsdVersion = config.getXsdVersion();
        }

        public EnterpriseConfiguration getConfiguration()
        {
            return config;
        }

        public NamePool getNamePool()
        {
            return config.getNamePool();
        }

        /// <summary>The XSD versions a compiler can use, as getLanguageVersion gives them.</summary>
        public const int VERSION10 = Saxon.Hej.Configuration.XSD10;

        public static class LanguageVersion
        {
            public const int XSD10 = Saxon.Hej.Configuration.XSD10;
            public const int XSD11 = Saxon.Hej.Configuration.XSD11;
        }

        public void setLanguageVersion(int version)
        {
            xsdVersion = version;
        }

        public int getLanguageVersion()
        {
            return xsdVersion;
        }

        /// <summary>
        /// Loads every source into a fresh PreparedSchema. A precompiled SCM file must be the only
        /// source. Read failures are tolerated as warnings when at least one document loads. If
        /// every source fails, a SchemaException is thrown.
        /// </summary>
        public PreparedSchema loadSources(IEnumerable<Source> sources)
        {
            try
            {
                PreparedSchema precompiledSchemaDoc = null;
                PreparedSchema newSchema = new PreparedSchema(getConfiguration());
                // Set before reading, because SchemaReader and setBeingRead record documents into
                // the current prepared schema.
                setPreparedSchema(newSchema);

                int n = 0;
                IList<SchemaDocument> schemaDocs = new List<SchemaDocument>();
                IList<XPathException> errorsReported = new List<XPathException>();
                foreach (Source source in sources)
                {
                    // Counts every source, including failed ones, so the single-unit SCM check and
                    // the error-message choice below reflect what was supplied.
                    n++;
                    if (source is PrecompiledSchemaSource)
                    {
                        ((PreparedSchema)((PrecompiledSchemaSource)source).getSchema()).copyTo(newSchema, this);
                    }
                    else
                    {
                        SchemaDocument doc;
                        try
                        {
                            doc = SchemaReader.read(source, this, null);
                        }
                        catch (XPathException err)
                        {
                            errorsReported.Add(err);
                            // A read failure is deferred rather than thrown, so other locations
                            // can still be tried.
                            continue;
                        }
                        if (doc.isCompiledSchemaDocument())
                        {
                            if (precompiledSchemaDoc != null)
                            {
                                // This catches a second SCM document. An SCM combined with plain
                                // documents is caught only after the loop, by the count of
                                // sources.
                                throw new SchemaException("An SCM input file must be loaded as a single unit");
                            }
                            try
                            {
                                precompiledSchemaDoc = new PreparedSchema(config);
                                precompiledSchemaDoc.importComponents(doc.getDocument().getRootNode().asActiveSource());
                              
                            }
                            catch (XPathException e)
                            {
                                throw new SchemaException(e);
                            }
                           
                        }
                        else
                        {
                            if (source is AugmentedSource)
                            {
                                NamespaceUri requiredTargetNamespace = ((AugmentedSource)source).getRequiredTargetNamespace();
                                if (requiredTargetNamespace != null)
                                {
                                    // A no-namespace requirement is checked first to give a
                                    // clearer message. The general check that follows would also
                                    // reject the same document.
                                    if (requiredTargetNamespace.Equals(NamespaceUri.NULL) && doc.getTargetNamespace() != NamespaceUri.NULL)
                                    {
                                        throw new SchemaException("The schema document at " + source.getSystemId() +
                                                                  " is required to be a no-namespace schema, but has a target namespace of " +
                                                                  doc.getTargetNamespace());
                                    }
                                    if (!requiredTargetNamespace.Equals(doc.getTargetNamespace()))
                                    {
                                        throw new SchemaException("The schema document at " + source.getSystemId() +
                                            " does not have the required target namespace " + requiredTargetNamespace);
                                    }
                                }
                            }
                            schemaDocs.Add(doc);
                            newSchema.addSchemaDocument(source.getSystemId());
                        }
                    }
                }

                if (precompiledSchemaDoc != null)
                {
                    if (n > 1)
                    {
                        throw new SchemaException("An SCM input file cannot be combined with other schema documents");
                    }
                    else
                    {
                        // The precompiled model replaces the one being built. Anything copied into
                        // newSchema earlier in the loop is discarded, but the check on n
                        // guarantees there was nothing else.
                        newSchema = precompiledSchemaDoc;
                    }
                }

                // if there are non-fatal errors, proceed if possible
                if (errorsReported.Count != 0)
                {
                    if (schemaDocs.Count == 0)
                    {
                        // With one source, its own error is rethrown unchanged. With several, all
                        // the messages are joined into one exception.
                        if (n == 1)
                        {
                            throw new SchemaException(errorsReported[0]);
                        }
                        else
                        {
                            StringBuilder message = new StringBuilder(
                                "Failed to load a schema from any of the suggested locations. ");
                            foreach (XPathException err in errorsReported)
                            {
                                message.append(err.Message);
                                message.append(". ");
                            }
                            throw new SchemaException(message.ToString());
                        }
                    }
                    else
                    {
                        foreach (XPathException err in errorsReported)
                        {
                            // At least one document loaded, so the other failures become warnings
                            // with code SXWN9000.
                            warning(err.Message, "SXWN9000", Loc.NONE);
                        }
                    }
                }

                // Copy the schema components to the PreparedSchema.
                foreach (SchemaDocument doc in schemaDocs)
                {
                    XSDSchemaElement s = doc.getXSDSchemaElement();
                    int errors = s.getErrorCount();
                    // Errors found while parsing a document stop the load before anything is
                    // copied or validated.
                    if (errors > 0)
                    {
                        string msg = (errors == 1 ? "One error was" : errors + " errors were") +
                                     " found while processing the schema";
                        throw new SchemaException(msg);
                    }
                    
                    // Status 3 marks the namespace as fully loaded, against the status 2 set by
                    // setBeingRead while a document is still in progress.
                    newSchema.setNamespaceStatus(doc.getTargetNamespace(), 3);
                    s.getSchema().copyTo(newSchema, this);
                    foreach (GlobalParam gp in s.getGlobalParams())
                    {
                        newSchema.addGlobalParam(gp);
                    }
                }

                // For an SCM load this validates the precompiled model.
                if (!newSchema.validate(this))
                {
                    throw new SchemaException("The schema is invalid");
                }


                PreparedSchema resultSchema = precompiledSchemaDoc ?? newSchema;

                // Automata are built and checked only for a schema compiled from source. A
                // precompiled model is returned as it stands, and the compiler's current schema is
                // left unchanged.
                if (resultSchema == newSchema) {
                    makeAllAutomata();
                    checkAllAutomata();
                    preparedSchema = newSchema;
                    return newSchema;
                }
                else
                {
                    return resultSchema;
                }
            }
            catch (UncheckedXPathException e)
            {
                var x = e.getXPathException();
                if (x is SchemaException)
                {
                    throw (SchemaException)x;
                }
                else
                {
                    throw new SchemaException(x);
                }
            }
        }

        /// <summary>
        /// Set a PreparedSchema as the current PreparedSchema.
        /// </summary>
        /// <param name="schema">A PreparedSchema to use</param>
        public void setPreparedSchema(PreparedSchema schema)
        {
            preparedSchema = schema;
        }

        /// <summary>
        /// Get the current PreparedSchema.
        /// </summary>
        /// <returns> the PreparedSchema in use.</returns>
        public PreparedSchema getPreparedSchema()
        {
            return preparedSchema;
        }

        /// <summary>
        /// Set the ErrorReporter to be used for error reporting. If this
        /// is not explicitly set, the standard ErrorReporter for the configuration is used.
        /// </summary>
        /// <param name="reporter">the ErrorReporter to be used</param>
        public void setErrorReporter(ErrorReporter reporter)
        {
            errorReporter = reporter;
        }
        /// <summary>
        /// Get the ErrorReporter to be used for error reporting. If this
        /// is not explicitly set, the standard ErrorReporter for the configuration is used.
        /// </summary>
        /// <returns>reporter the ErrorReporter to be used</returns>

        public ErrorReporter getErrorReporter()
        {
            if (errorReporter == null)
            {
                errorReporter = config.makeErrorReporter();
            }
            return errorReporter;
        }
        /// <summary>
        /// Return the number of errors reported by this compiler.
        /// </summary>
        /// <returns>the number of previous errors</returns>

        public int getErrorCount()
        {
            return errorCount;
        }

        /// <summary>
        /// Set the lower and upper limits for occurrence counters, that is, for minOccurs and for maxOccurs
        /// where maxOccurs is a number other than 0 or unbounded.
        /// </summary>
        /// <param name="minimum">the minimum value of minOccurs and maxOccurs</param>
        /// <param name="maximum">the maximum value of minOccurs and maxOccurs</param>

        public void setOccurrenceLimits(int minimum, int maximum)
        {
            // A minimum below 1, or a maximum that is less than the minimum, is
            // rejected. For example (1, 1) and (1, 2) are accepted, while (2, 1) fails.
            if (minimum < 1 || minimum > maximum)
            {
                throw new IllegalArgumentException("Invalid occurrence limits: min<1 or max<min");
            }
            occurrenceLimits = [minimum, maximum];
        }
        /// <summary>
        /// Get the lower and upper limits for occurrence counters, that is, for minOccurs and for maxOccurs
        /// where maxOccurs is a number other than 0 or unbounded.
        /// </summary>
        /// <returns>an array containing two integers, the minimum and maximum values of minOccurs and maxOccurs</returns>

        public int[] getOccurrenceLimits()
        {
            return occurrenceLimits;
        }

        /// <summary>
        /// Indicate that a schema document is believed to exist at the given URI, but has not yet
        /// been successfully parsed
        /// </summary>
        /// <param name="targetNamespace">the target namespace of the document being notified</param>
        /// <param name="systemId">the system id of the schema document in question</param>

        public void setBeingRead(NamespaceUri targetNamespace, string systemId)
        {
            // Adds to the in-progress set and records the document in the current prepared schema,
            // so getPreparedSchema() must not be null at this point.
            documentsBeingRead.Add(systemId);
            getPreparedSchema().addSchemaDocument(targetNamespace, systemId);
            getPreparedSchema().setNamespaceStatus(targetNamespace, 2);
        }

        /// <summary>
        /// Determine whether a schema document is believed to exist at the given URI, but has not yet
        /// been successfully parsed
        /// </summary>
        /// <param name="systemId">the system id of the schema document in question</param>
        /// <returns>true if the specified URL has been notified using beingRead(), but not markAsRead()</returns>

        public bool isBeingRead(string systemId)
        {
            return documentsBeingRead.Contains(systemId);
        }

        /// <summary>
        /// Indicate that a schema has been successfully parsed
        /// </summary>
        /// <param name="systemId">the system id of the schema document that has just been parsed</param>
        /// <param name="schema">the XSDSchemaElement object representing the result
        /// of parsing this schema document (the value of this argument is usually
        /// the same as the value returned by getSchemaDocument(systemId))</param>

        public void markAsRead(string systemId, XSDSchemaElement schema)
        {
            documentsBeingRead.Remove(systemId);
            // The key must be built exactly as in getExistingSchemaDocument, or lookups will miss.
            documentsAlreadyRead.Put(systemId + "##" + schema.getTargetNamespace(), schema);
        }

        /// <summary>
        /// Report whether references to missing top-level components are to be tolerated. The default (and the
        /// only value permitted by the specification) is false
        /// </summary>
        /// <returns> true if missing components should be tolerated</returns>

        public bool isAllowDanglingReferences()
        {
            return allowDanglingReferences;
        }

        /// <summary>
        /// Gets the XSDSchemaElement object for a given schema document
        /// </summary>
        /// <param name="systemId">the system identifier of the schema document</param>
        /// <param name="targetNamespace">the target namespace of the required schema</param>
        /// <returns>the XSDSchemaElement object which holds the result of parsing the schema document,
        /// or null if the schema document has not been parsed (or does not exist).</returns>

        public XSDSchemaElement getExistingSchemaDocument(string systemId, NamespaceUri targetNamespace)
        {
            return documentsAlreadyRead.Get(systemId + "##" + targetNamespace);
        }

        /// <summary>
        /// Method to get the PipelineConfiguration, which includes the ErrorListener to be used
        /// for reporting of all errors
        /// </summary>
        /// <returns>a PipelineConfiguration object</returns>
        public PipelineConfiguration getPipelineConfiguration()
        {
            if (pipelineConfiguration == null)
            {
                pipelineConfiguration = config.makePipelineConfiguration();
            }
            return pipelineConfiguration;
        }

        /// <summary>
        /// Set the PipelineConfiguration. This defines an ErrorListener to be used for reporting of all errors
        /// </summary>
        /// <param name="pipelineConfiguration">the PipelineConfiguration to be used.</param>

        public void setPipelineConfiguration(PipelineConfiguration pipelineConfiguration)
        {
            this.pipelineConfiguration = pipelineConfiguration;
        }

        /// <summary>
        /// Specify a schema URI resolver to be used when include and import directives are encountered.
        /// </summary>
        /// <param name="resolver">the URI resolver to be used</param>

        public void setSchemaURIResolver(SchemaURIResolver resolver)
        {
            schemaURIResolver = resolver;
        }

        /// <summary>
        /// Get the schema URI resolver to be used when include and import directives are encountered.
        /// </summary>
        /// <returns>the URI resolver that is being used</returns>

        public SchemaURIResolver getSchemaURIResolver()
        {
            return schemaURIResolver;
        }

        /// <summary>
        /// Validate the schema contained in the current PreparedSchema.
        /// Note that it is not necessary for all schema documents to have been read using {@link #loadSources},
        /// for example, a schema document can be constructed or edited in memory.
        /// </summary>
        /// <exception cref="SchemaException">If the schema is invalid</exception>

        public void compile()
        {
            // Uses the current prepared schema, which must have been set beforehand, for example
            // by loadSources, validate or setPreparedSchema.
            if (!preparedSchema.validate(this))
            {
                throw new SchemaException("The schema is invalid");
            }
        }

        /// <summary>
        /// Validate and compile the schema contained in a schema document.
        /// <para>Note that it is not necessary for all schema documents to have been read using {@link #loadSources}: </para>
        /// for example, a schema document can be constructed or edited in memory.
        /// </summary>
        /// <param name="doc">a SchemaDocument, which will remain associated with the schema
        /// that is compiled which will inorporate the contents of that SchemaDocument. Compilation
        /// may modify the SchemaDocument.</param>
        /// <returns>the compiled PreparedSchema</returns>
        /// <throws>SchemaException if the supplied document is a SCM file, or if the schema is invalid</throws>

        public PreparedSchema validate(SchemaDocument doc)
        {
            if (doc.isCompiledSchemaDocument())
            {
                throw new SchemaException("Only source schema documents (not SCM compiled schemas) are accepted here");
            }
            XSDSchemaElement root = doc.getXSDSchemaElement();
            // The document's own schema becomes the current one only for this call. It is cleared
            // before returning, so later calls that read the current schema need it set again.
            preparedSchema = root.getSchema();
            int errors = root.getErrorCount();
            if (errors > 0)
            {
                string msg = (errors == 1 ? "One error was" : errors + " errors were") +
                             " found while processing the schema";
                throw new SchemaException(msg);
            }
            foreach (GlobalParam gp in root.getGlobalParams())
            {
                preparedSchema.addGlobalParam(gp);
            }
            recompile();
            PreparedSchema schema = preparedSchema;
            preparedSchema = null;
            return schema;
        }

        /**
         * Validate the current schema and then build and check the automata for its complex types.
         *
         * @throws SchemaException if the schema is invalid. {@link #getErrorReporter} may or may not be set
         *                         to hold more detailed information about the errors.
         */

        public void recompile()
        {
            compile();
            makeAllAutomata();
            checkAllAutomata();
        }

        /**
         * Record a reference to a missing top-level schema component, so that a message for the same
         * component is reported only once.
         *
         * @param componentType the component type, for example "element declaration"
         * @param componentName the name of the missing component, for example "{http://www.example.com/}elem1"
         * @return true if this is the first time we have caught an undefined reference to this component
         */

        public bool reportMissingComponent(String componentType, StructuredQName componentName)
        {
            // Report the error if we haven't previously reported a missing component of the same name and type. This ensures
            // the same error is reported during redefine and override processing as is reported normally.
            String key = componentType + " " + componentName.getEQName();
            // The key joins the component type and the EQName, so an element and a type with the
            // same name are tracked separately. HashSet.Add returns false on a repeat, which
            // suppresses the duplicate report.
            return componentsReportedMissing.Add(key);
        }

        /// <summary>
        /// Method to generate a fatal error message
        /// </summary>
        /// <param name="message">the text of the message</param>
        /// <param name="locator">the location of the error</param>
        public void error(String message, Location locator)
        {
            // Only errors are counted. Warnings never change getErrorCount().
            errorCount++;
            getErrorReporter().report(new XmlProcessingIncident(message, "SXXP0006", locator));
        }

        /// <summary>
        /// Method to generate a warning
        /// </summary>
        /// <param name="message">the text of the message</param>
        /// <param name="errorCode">the error code to be used</param>
        /// <param name="locator">the location of the error</param>
        public void warning(String message, String errorCode, Location locator)
        {
            // Warnings from documents produced by the override transformation get a fixed
            // placeholder location, so users are not pointed into the transformation stylesheet.
            if (locator.getSystemId() != null) {
                // This is a hack to suppress warnings in a schema document created in-memory
                // by carrying out a transformation of another schema using override.xsl
                if (locator.getSystemId().EndsWith("override.xsl")) {
                    locator = new Loc("schema_document_resulting_from_override_processing", -1, -1);
                }
            }
            XmlProcessingIncident incident = (XmlProcessingIncident)
                new XmlProcessingIncident(message, errorCode, locator).asWarning();
            getErrorReporter().report(incident);
        }

        /// <summary>
        /// Add a PendingTypeCheck object to the collection of "type checks pending".
        /// The purpose of registering a pending type check is that some aspects of component
        /// validation depend on findng out whether a particular complex type is or is not
        /// derived from another.
        /// </summary>
        /// <param name="constraint">an IdentityConstraintReference that requires access to
        /// information about the complex type derivation tree.</param>
        /// <param name="contextItemType">the type to proces in the context of the constraint</param>

        public void addPendingTypeCheck(IdentityConstraintReference constraint, SchemaType contextItemType)
        {
            if (identityConstraintsAwaitingTypeChecking == null)
            {
                identityConstraintsAwaitingTypeChecking = new Dictionary<IdentityConstraintReference, SchemaType>(20);
            }
            // Put replaces any earlier context type recorded for the same constraint.
            identityConstraintsAwaitingTypeChecking.Put(constraint, contextItemType);
        }

        /// <summary>
        /// Type checks of identity constraints; currently this does nothing.
        /// </summary>
        public void typeCheckIdentityConstraints()
        {
        }

    /// <summary>
    /// Transform a schema represented as an XML document tree into an internal SchemaDocument object
    /// by doing a chameleon schema transformation against chameleon.xsl.
    /// </summary>
    /// <param name="input">the schema document to be transformed</param>
    /// <param name="referrer">the referring schema element that requires the transformation (indicating
    /// the new target namespace)</param>
    /// <returns>a new schema document which is transformed object model of the input schema, where
    /// the target namespace has been applied to any schema components that can validly be modified.</returns>
    /// <throws>SchemaException if errors occur</throws>

    public SchemaDocument doChameleonTransformation(NodeInfo input, SchemaElement referrer)
        {
            // The transformer is created lazily and reused for every later chameleon include by
            // this compiler.
            if (chameleonTransformer == null)
            {
                chameleonTransformer = new SchemaDocumentTransformer(config, "chameleon.xsl");
            }
            GlobalParameterSet params1 = new GlobalParameterSet();
            // The referring schema's target namespace is passed as an xs:anyURI stylesheet
            // parameter. The transformation applies it to the components that can take a new
            // namespace.
            params1.put(NamespaceUri.NULL.qName("newTargetNamespace"), new AnyURIValue(referrer.getXSDSchemaElement().getTargetNamespace().toUnicodeString()));

            // Uses the pipeline configuration field directly, not getPipelineConfiguration(), so
            // the value can still be null if none has been set or created yet.
            TreeInfo tree = chameleonTransformer.transform(this, pipelineConfiguration, referrer, input, params1);
            return new SchemaDocument(tree);
        }

        /// <summary>
        /// Transform a schema represented as an XML document tree into an internal SchemaDocument object
        /// by doing an override transformation against override.xsl.
        /// </summary>
        /// <param name="input">the schema document to be transformed (after chameleon expansion)</param>
        /// <param name="referrer">the referring schema element that requires the transformation (indicating
        /// the new target namespace)</param>
        /// <returns>a new schema document which is transformed object model of the input schema, this time modified
        /// to take account of the effect of any override elements in the original</returns>
        /// <throws>SchemaException if errors occur</throws>

        public SchemaDocument doOverrideTransformation(NodeInfo input, SchemaElement referrer)
        {
            if (overrideTransformer == null)
            {
                overrideTransformer = new SchemaDocumentTransformer(config, "override.xsl");
            }
            GlobalParameterSet params1 = new GlobalParameterSet();
            // The referring override element node itself is passed to the stylesheet as a
            // parameter.
            params1.put(NamespaceUri.NULL.qName("overrideElement"), referrer);
            TreeInfo tree = overrideTransformer.transform(this, pipelineConfiguration, referrer, input, params1);
            return new SchemaDocument(tree);
        }

        public void scheduleAutomaton(CompiledComplexType type)
        {
            scheduledForAutomaton.Add(type);
        }

        public void scheduleAutomatonCheck(CompiledComplexType parent, CompiledComplexType type)
        {
            scheduledForAutomatonCheck.Add([parent, type]);
        }

        /// <summary>
        /// Must run after validation, because building an automaton relies on fully resolved
        /// components. checkAllAutomata needs these machines, so it must run after this.
        /// </summary>
        public void makeAllAutomata()
        {
            foreach (CompiledComplexType ct in scheduledForAutomaton)
            {
                ct.makeAutomaton(this);
            }
        }

        public void checkAllAutomata()
        {
            foreach (CompiledComplexType[] cts in scheduledForAutomatonCheck)
            {
                CompiledComplexType type = cts[1];
                CompiledComplexType baseType = cts[0];
                // A null result means the base machine subsumes the derived one. A message
                // starting with "?" means the check could not reach a decision, and that leading
                // character is stripped before the message is shown.
                string msg = FiniteStateMachine.subsumesMachine(baseType.getFiniteStateMachine(), type.getFiniteStateMachine(), this);
                if (msg != null)
                {
                    string message;
                    if (msg.StartsWith("?"))
                    {
                        message =
                            "Saxon is unable to determine whether or not the content model of the complex type " +
                            type.getType().getDescription() +
                            " is a valid restriction of the content model of the type " +
                            baseType.getType().getDescription() + ". " + msg.Substring(1);
                    }
                    else
                    {
                        message = "The content model of the complex type " + type.getType().getDescription() +
                                  " is not a valid restriction of the content model of the type " +
                                  baseType.getType().getDescription() + ". " + msg;
                    }
                    
                    // The first failing pair is reported and then thrown, so any remaining pairs
                    // are not checked.
                    error(message, type.getType());
                    throw new SchemaException(message);
                }
            }
        }

        /// <summary>
        /// Add a member to a substitution group
        /// </summary>
        /// <param name="owner">the owner of the substitution group</param>
        /// <param name="member">a member of the substitution group</param>
        
        public void addSubstitutionGroupMember(ElementDecl owner, ElementDecl member) {
            // Serialized on this compiler instance, so concurrent fixups cannot interleave the
            // read-check-write of one group's member set.
            lock (this) {
                ISet<ElementDecl> members = preparedSchema.getSubstitutionGroupMembers(owner);
                // Adding an existing member again does nothing, and an element naming itself skips
                // the substitutability check.
                if (!members.Contains(member)) {
                    if (member != owner) {
                        // neither of these statements should be needed, but in some cases the member needs to be fixed
                        // up before it can be checked, and the owner is sometimes needed.
                        member.fixup(this);
                        string problem = member.isValidlySubstitutable(owner);
                        if (problem != null) {
                            bool fatal = false;
                            // Only a required-type-derivation failure under XSD 1.1 is fatal.
                            // Every other problem turns into a warning, and the member is left out
                            // of the group.
                            if (xsdVersion == 11 && problem.StartsWith("required type derivation method")) {
                                fatal = true;
                            }
                            String nameOfMember = member.getDisplayName();
                            string message = "Element " + Err.wrap(nameOfMember, Err.ELEMENT) +
                                             " cannot participate in the substitution group of element " +
                                             Err.wrap(owner.getName(), Err.ELEMENT) + ": " + problem;
                            try {
                                // This looks for a higher owner in the group chain that the member
                                // could validly substitute for, and adds that to the message as a
                                // hint. A missing component just ends the search quietly.
                                foreach (ElementDecl dan in owner.getSubstitutionGroupOwners()) {
                                    if (member.isValidlySubstitutable(dan) == null) {
                                        message = message + ". However, element " +
                                                  Err.wrap(nameOfMember, Err.ELEMENT) +
                                                  " can substitute for element " +
                                                  Err.wrap(dan.getDisplayName(), Err.ELEMENT);
                                        break;
                                    }
                                }
                            }
                            catch (MissingComponentException) {
                            }
                            if (fatal) {
                                error(message, member);
                                throw new SchemaException("Disallowed substitution group membership");
                            } else {
                                warning(message, SaxonErrorCode.SXSD1002, member);
                                return;
                            }
                        }
                    }
                    members.Add(member);
                    // Written back explicitly, without relying on the set returned by the getter
                    // being the stored set.
                    preparedSchema.setSubstitutionGroupMembers(owner, members);
                }
            }
        }

        /// <summary>
        /// Given the URI for one of the schema-defined namespaces (currently xml:, xsi: or fn:), get
        /// a PreparedSchema describing that namespace
        /// </summary>
        /// <param name="namespace">one of the schema-defined namespaces</param>
        /// <returns>a PreparedSchema which defines the given namespace</returns>
        /// <exception cref="IllegalArgumentException">if it is not one of the schema-defined namespaces</exception>

        public PreparedSchema getSchemaForBuiltInNamespace(NamespaceUri @namespace) {
            // Built-in schemas are cached on the configuration, so each one is built at most once
            // for all compilers that share it.
            EnterpriseConfiguration config = getConfiguration();
            PreparedSchema schema = config.getCachedSchema(@namespace);
            if (schema != null) {
                return schema;
            }

            if (@namespace == NamespaceUri.XML) {
                schema = getSchemaForXmlNamespace();
                config.setCachedSchema(@namespace, schema);
                return schema;
            }

            if (@namespace == NamespaceUri.SCHEMA_INSTANCE) {
                schema = getSchemaForXsiNamespace();
                config.setCachedSchema(@namespace, schema);
                return schema;
            }

            if (@namespace == NamespaceUri.FN) {
                Stream stream = Saxon.Hej.Version.platform.locateResource("xpath-functions.scm", new List<string>());
                if (config.isTiming()) {
                    config.getLogger().info("Loading schema from resources for: " + "http://www.w3.org/2005/xpath-functions");
                }
                try {
                    PreparedSchema ps = new PreparedSchema(config);
                    ps.addSchemaSource(new StreamSource(stream), config.makeErrorReporter(), this);
                    ps.setNamespaceStatus(NamespaceUri.FN, 3);
                    ps.addBuiltInNamespace(NamespaceUri.FN);
                    stream.Close();
                    // This replaces the compiler's current prepared schema as a side effect,
                    // because recompile() works on the current schema.
                    preparedSchema = ps;
                    recompile();
                    config.setCachedSchema(@namespace, ps);
                    return ps;
                }
                catch (Exception e) when (e is SchemaException || e is IOException) {
                    // The bundled schema should always compile. A failure is turned into an
                    // IllegalStateException, and the original exception is not attached.
                    throw new IllegalStateException("Failed to load internal copy of xpath-functions.scm");
                }
            }

            // Any namespace other than xml, xsi or fn is rejected, and the message holds the
            // namespace.
            throw new IllegalArgumentException(@namespace.ToString());
        }

        private PreparedSchema getSchemaForXmlNamespace() {
            return config.getSchemaForXmlNamespace();
        }

        private PreparedSchema getSchemaForXsiNamespace() {
            return config.getSchemaForXsiNamespace();
        }
    }
}
