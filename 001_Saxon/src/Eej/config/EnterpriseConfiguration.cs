using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using Saxon.Eej.ee.config;
using Saxon.Eej.ee.extfn;
using Saxon.Eej.ee.extfn.js;
using Saxon.Eej.ee.optim;
using Saxon.Eej.ee.parallel;
using Saxon.Eej.ee.s9api;
using Saxon.Eej.ee.schema;
using Saxon.Eej.ee.schema.sdoc;
using Saxon.Eej.ee.stream;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.trans;
using Saxon.Eej.ee.update;
using Saxon.Eej.ee.validate;
using Saxon.Eej.expr;
using Saxon.Eej.trans;
using Saxon.Eej.xsltextn.style;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.accum;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;
using Saxon.Hej.functions.registry;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.query;
using Saxon.Hej.regex;
using Saxon.Hej.s9api;
using Saxon.Hej.serialize;
using Saxon.Hej.str;
using Saxon.Hej.style;
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.type.gnode;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;
using Saxon.Ejava.lang;
using Saxon.Ejava.util;
using Saxon.Ejavax.xml.transform;
using Saxon.Ejavax.xml.transform.stream;
using ErrorReporter = Saxon.Hej.lib.ErrorReporter;
using Schema = Saxon.Hej.type.Schema;
using SchemaException = Saxon.Hej.type.SchemaException;
using XPathException = Saxon.Hej.trans.XPathException;


namespace Saxon.Eej.config
{
    /// <summary>
    /// A Configuration used for Saxon-EE.
    /// </summary>
    public sealed class EnterpriseConfiguration : ProfessionalConfiguration
    {
        /// <summary>
        /// Holds LicenseFeature bits OR-ed together; testFeature reads it as a mask.
        /// </summary>
        private int licensedFeatures; // -1 means not yet set
        private SchemaURIResolver schemaURIResolver;
        private readonly SchemaURIResolver standardSchemaResolver;
        /// <summary>
        /// Index 0 is the minimum and index 1 the maximum; setOccurrenceLimits keeps minimum at
        /// least 1 and not above maximum.
        /// </summary>
        private int[] occurrenceLimits = { 100, 250 };
        /// <summary>
        /// Defaults to the processor count at construction; the RESULT_DOCUMENT_THREADS feature
        /// replaces it with any integer, without a range check.
        /// </summary>
        private int resultDocumentThreadsLimit = Saxon.Ejava.lang.Runtime.getRuntime().availableProcessors();
        private int thresholdForCompilingTypes = 100;
        private int thresholdForInliningFunctions = 100;
        private int maxCompiledClasses = 10000;
        /// <summary>
        /// Empty means "not decided yet"; isStreamabilityEnabled then derives the value from the
        /// licence and stores it, so an explicit setting always wins and a derived one is fixed
        /// after its first read.
        /// </summary>
        private Optional<bool> streamabilityEnabled = Optional<bool>.empty();
        private readonly ConcurrentDictionary<string, RegularExpression> regexCache = new ConcurrentDictionary<string, RegularExpression>();
        private long regexAttempts = 0L;
        /// <summary>
        /// An absent namespace is never stored: SCHEMA_NAMESPACE_ABSENT is represented by having no
        /// entry, which is also what lookups default to. Access goes through lock (this) because
        /// the dictionary itself is not concurrent.
        /// </summary>
        private readonly IDictionary<NamespaceUri, int> namespaceStatus = new Dictionary<NamespaceUri, int>();
        private readonly IDictionary<NamespaceUri, PreparedSchema> schemaCache = new ConcurrentDictionary<NamespaceUri, PreparedSchema>();
        private MultithreadingFactory multithreadingFactory;
        private PreparedSchema schemaForXml;
        private PreparedSchema schemaForXsi;
        private PreparedSchema schemaForFn;
        /// <summary>
        /// Searched linearly by integrateSchema and getSchemaForUuid; the list only grows.
        /// </summary>
        private readonly IList<PreparedSchema> distinctSchemata = new List<PreparedSchema>();

        /// <summary>
        /// Reason code used when a licence load fails with an exception that carries no reason of
        /// its own.
        /// </summary>
        private const int LICENSE_NOT_LOADED = 5;
        private const int SCHEMA_NAMESPACE_ABSENT = 1;
        private const int XSD11 = 11;
        private const int MAKE_SEARCHABLE = 10000;
        private const int JIT_OPTION = 1024;
        private const int REGEX_CACHE_OPTION = 4096;

        private static class FeatureCode
        {
            public const int ALLOW_MULTITHREADING = 2;
            public const int LICENSE_FILE_LOCATION = 16;
            public const int LICENSE_DETAILS = 33;
            public const int MAX_COMPILED_CLASSES = 40;
            public const int OCCURRENCE_LIMITS = 47;
            public const int RESULT_DOCUMENT_THREADS = 56;
            public const int SCHEMA_URI_RESOLVER = 58;
            public const int SCHEMA_URI_RESOLVER_CLASS = 59;
            public const int STREAMABILITY = 68;
            public const int THRESHOLD_FOR_COMPILING_TYPES = 76;
            public const int THRESHOLD_FOR_FUNCTION_INLINING = 122;
            public const int VALIDATION_WARNINGS = 123;
        }

        /// <summary>
        /// Single-bit values so that they can be combined into the licensedFeatures mask.
        /// </summary>
        private static class LicenseFeature
        {
            public const int SCHEMA_VALIDATION = 1;
            public const int ENTERPRISE_XSLT = 2;
            public const int ENTERPRISE_XQUERY = 4;
            public const int PROFESSIONAL_EDITION = 8;
        }

        /// <summary>
        /// Create a Configuration
        /// </summary>
        public EnterpriseConfiguration() : base()
        {
            // Created before the allow-multithreading property is switched on, so that the factory
            // exists as soon as the feature can be consulted.
            multithreadingFactory = new MultithreadingFactory(this);
            internalSetBooleanProperty(FeatureCode.ALLOW_MULTITHREADING, "http://saxon.sf.net/feature/allow-multithreading", true);
            setStaticQueryContextFactory(new StaticQueryContextFactory_Inner(this));
            
            // The EE default optimisation level is applied to the default XSLT compiler settings
            // as well, so that stylesheets compiled with default settings get the same options as
            // this configuration.
            optimizerOptions = OptimizerOptions.FULL_EE_OPTIMIZATION;
            defaultXsltCompilerInfo.setOptimizerOptions(optimizerOptions);

            standardSchemaResolver = new StandardSchemaResolver(this);
            minimalSchema = new PreparedSchema(this);
        }

        private class StaticQueryContextFactory_Inner : StaticQueryContextFactory
        {
            private readonly EnterpriseConfiguration outerInstance;
            public StaticQueryContextFactory_Inner(EnterpriseConfiguration outerInstance)
            {
                this.outerInstance = outerInstance;
            }
            public override StaticQueryContext newStaticQueryContext(Saxon.Hej.Configuration config, bool copyFromDefault)
            {
                return new StaticQueryContextEE(outerInstance, copyFromDefault);
            }
        }
        protected internal override StaticQueryContext makeStaticQueryContext(bool copyFromDefault)
        {
            StaticQueryContext sqc = base.makeStaticQueryContext(copyFromDefault);
            // The schema-aware flag is copied from the default context only when one exists;
            // otherwise the base class setting stays.
            if (defaultStaticQueryContext is { }) {
                sqc.setSchemaAware(defaultStaticQueryContext.isSchemaAware());
            }
            return sqc;
        }

        /// <summary>
        /// Get the edition code of this configuration
        /// </summary>
        /// <returns>
        /// The code "EE" for <code>Saxon-EE</code>
        /// </returns>
        public override string getEditionCode()
        {
            return "EE";
        }

        /// <summary>
        /// Set a configuration property that takes an object as its value
        /// </summary>
        /// <param name="feature">The property name</param>
        /// <param name="value">Value to set for the named property</param>
        public override void setFeature(FeatureData feature, object value)
        {
            int id = feature.code;
            string name = FeatureIndex.getData(id).uri;
            switch (id)
            {
                case FeatureCode.OCCURRENCE_LIMITS:
                    // Expects "min,max", for example "100,250". A comma at position 0 (empty
                    // minimum) or no comma at all is rejected before any parsing; non-numeric
                    // parts and any min/max violation are rejected by the parse and by
                    // setOccurrenceLimits.
                    string occCounts = value.ToString();
                    int comma = occCounts.IndexOf(',');
                    if (comma < 1)
                    {
                        throw new IllegalArgumentException("Value of " + name + "must be two integers, comma-separated");
                    }
                    try
                    {
                        int min = Utils.ParseInt(occCounts.Substring(0, comma));
                        int max = Utils.ParseInt(occCounts.Substring(comma + 1));
                        setOccurrenceLimits(min, max);
                    }
                    catch (NumberFormatException)
                    {
                        throw new IllegalArgumentException("Value of " + name + "must be two integers, comma-separated");
                    }
                    break;
                case FeatureCode.RESULT_DOCUMENT_THREADS:
                    resultDocumentThreadsLimit = requireInteger(name, value);
                    return;
                case FeatureCode.SCHEMA_URI_RESOLVER:
                    if (!(value is SchemaURIResolver))
                    {
                        throw new IllegalArgumentException("SCHEMA_URI_RESOLVER value must be an instance of net.sf.saxon.lib.SchemaURIResolver");
                    }
                    setSchemaURIResolver((SchemaURIResolver)value);
                    return;
                case FeatureCode.SCHEMA_URI_RESOLVER_CLASS:
                    // The class name is instantiated and then registered in the same way as a
                    // resolver supplied directly, so it is also given this configuration.
                    setSchemaURIResolver((SchemaURIResolver)instantiateClassName(name, value, typeof(SchemaURIResolver)));
                    return;
                case FeatureCode.STREAMABILITY:
                    switch (requireString(name, value))
                    {
                        case "off":
                            setStreamabilityEnabled(false);
                            break;
                        case "standard":
                            setStreamabilityEnabled(true);
                            break;
                        case "extended":
                            throw new IllegalArgumentException("The value STREAMABILITY = 'extended' is no longer recognized");
                        default:
                            throw new IllegalArgumentException("Unrecognized value STREAMABILITY = '" + value + "': must be 'off' or 'standard'");
                    }
                    return;
                case FeatureCode.THRESHOLD_FOR_COMPILING_TYPES:
                    thresholdForCompilingTypes = requireInteger(name, value);
                    return;
                case FeatureCode.THRESHOLD_FOR_FUNCTION_INLINING:
                    thresholdForInliningFunctions = requireInteger(name, value);
                    return;
                case FeatureCode.MAX_COMPILED_CLASSES:
                    maxCompiledClasses = requireInteger(name, value);
                    return;
                // These three codes are accepted but ignored here, so setting them never reaches
                // the base class.
                case FeatureCode.LICENSE_FILE_LOCATION:
                    break;
                case FeatureCode.LICENSE_DETAILS:
                    break;
                case FeatureCode.VALIDATION_WARNINGS:
                    break;
                default:
                    base.setFeature(feature, value);
                    break;
            }
        }

        

        /// <summary>
        /// Get a configuration property.
        /// </summary>
        /// <param name="feature">The requested property</param>
        /// <returns>The value of the requested property</returns>
        protected internal override object getFeature(FeatureData feature)
        {
            int id = feature.code;
            // Boolean features are kept by the base class, so they are answered there before the
            // EE-specific cases.
            if (booleanFeatures.contains(id))
            {
                return base.getFeature(feature);
            }
            switch (id)
            {
                case FeatureCode.LICENSE_FILE_LOCATION:
                    return "";
                case FeatureCode.OCCURRENCE_LIMITS:
                    return occurrenceLimits[0] + "," + occurrenceLimits[1];
                case FeatureCode.THRESHOLD_FOR_COMPILING_TYPES:
                    return thresholdForCompilingTypes;
                case FeatureCode.THRESHOLD_FOR_FUNCTION_INLINING:
                    return thresholdForInliningFunctions;
                case FeatureCode.MAX_COMPILED_CLASSES:
                    return maxCompiledClasses;
                case FeatureCode.RESULT_DOCUMENT_THREADS:
                    return resultDocumentThreadsLimit;
                case FeatureCode.SCHEMA_URI_RESOLVER:
                    return getSchemaURIResolver();
                case FeatureCode.SCHEMA_URI_RESOLVER_CLASS:
                    // Reports only the simple type name of the resolver in use, which is the
                    // standard resolver when none was registered, so the result may not be usable
                    // to instantiate it again.
                    return getSchemaURIResolver().GetType().Name;
                case FeatureCode.STREAMABILITY:
                    return isStreamabilityEnabled() ? "standard" : "off";
                default:
                    return base.getFeature(feature);
            }
        }

        /// <summary>
        /// Check whether a particular extension is licensed (if not, throw an exception
        /// with an appropriate message).
        /// </summary>
        /// <param name="feature">the feature to be tested as the numeric value
        /// defined as a constant in this class</param>
        /// <param name="name">the name of the feature, to be included in error messages</param>
        /// <param name="localLicenseId">license identifier for this licensed object. For example,
        /// a stylesheet has a license identifier relating to the stylesheet for which this
        /// license is valid.</param>
        public override void checkLicensedFeature(int feature, string name, int localLicenseId)
        {
            // A package or stylesheet that carries its own licence identifier is checked first, so
            // a feature granted there is permitted without consulting or loading the main licence
            // at all; a negative identifier skips this step.
            if (localLicenseId >= 0 && isFeatureAllowedBySecondaryLicense(localLicenseId, feature))
            {
                return;   // permit the function
            }

            // Two separate loading paths are tried in turn: a forced load when the licence was
            // positively not found, then an ordinary load if no licence is recorded as found; any
            // failure is rethrown as a LicenseException naming the feature, keeping the original
            // reason code when there is one and using LICENSE_NOT_LOADED otherwise.
            if (isLicenseNotFound())
            {
                try
                {
                    forceLoadLicense();
                }
                catch (Exception e)
                {
                    int exitCode = e is LicenseException ? ((LicenseException)e).getReason() : LICENSE_NOT_LOADED;
                    throw new LicenseException(e.Message + ". A license is needed to use " + name, exitCode);
                }
            }
            if (!isLicenseFound())
            {
                try
                {
                    loadLicense();
                }
                catch (Exception e)
                {
                    int exitCode = e is LicenseException ? ((LicenseException)e).getReason() : LICENSE_NOT_LOADED;
                    throw new LicenseException(e.Message + ". A license is needed to use " + name, exitCode);
                }
            }
            // Reached only when a licence is present; this reports the specific feature bit if
            // that licence does not include it.
            reportIfMissingLicenseFeature(feature, name);
        }

        protected internal override void setLicensedFeatures()
        {
            // The professional-edition bit is always set; the other bits are added only for
            // features whose licence entry is exactly "yes", so any other value, including
            // absence, leaves that feature off.
            licensedFeatures = LicenseFeature.PROFESSIONAL_EDITION;
            if ("yes".Equals(getFeature("SAV")))
            {
                licensedFeatures |= LicenseFeature.SCHEMA_VALIDATION;
            }
            if ("yes".Equals(getFeature("SAQ")))
            {
                licensedFeatures |= LicenseFeature.ENTERPRISE_XQUERY;
            }
            if ("yes".Equals(getFeature("SAT")))
            {
                licensedFeatures |= LicenseFeature.ENTERPRISE_XSLT;
            }
        }

        /// <summary>
        /// Test a licensed feature to determine whether it is present in the current
        /// system configuration.
        /// </summary>
        /// <param name="feature">An integer identifying the required feature.</param>
        /// <returns>true if the feature is present, false if it is not.</returns>
        protected internal override bool testFeature(int feature)
        {
            // Any overlap counts, so a caller passing several bits OR-ed together gets true when
            // at least one of them is licensed.
            return (licensedFeatures & feature) != 0;
        }


        /// <summary>
        /// Report an error indicating that the requested feature requires Saxon-EE
        /// </summary>
        protected internal override void needEnterpriseEdition()
        {
            throw new UnsupportedOperationException("This operation requires a valid Saxon-EE license file");
        }

        public override StyleNodeFactory makeStyleNodeFactory(Compilation compilation)
        {
            PackageData pd = compilation.getPackageData();
            // Without package data the EE factory is always used; with it, the EE factory is used
            // only if the package's own licence or the main licence grants schema validation.
            if (pd != null)
            {
                int licenseId = pd.getLocalLicenseId();
                int bit = LicenseFeature.SCHEMA_VALIDATION;
                if (!(isFeatureAllowedBySecondaryLicense(licenseId, bit) || isLicensedFeature(bit)))
                {
                    return base.makeStyleNodeFactory(compilation);
                }
            }
            return new StyleNodeFactoryEE(this, compilation);
        }

        /// <summary>
        /// Create a stylesheet package
        /// </summary>
        /// <returns>An empty package for stylesheet code</returns>
        public override StylesheetPackage makeStylesheetPackage()
        {
            if (!isLicensedFeature(LicenseFeature.ENTERPRISE_XSLT))
            {
                return new StylesheetPackage(this);
            }
            else
            {
                return new StylesheetPackageEE(this);
            }
        }

        /// <summary>
        /// Construct an AccumulatorRegistry, using the EE implementation.
        /// </summary>
        /// <returns>A newly constructed AccumulatorRegistry</returns>
        public override AccumulatorRegistry makeAccumulatorRegistry()
        {
                return new AccumulatorRegistryEE();
         }

        /// <summary>
        /// Get the vendor-implemented functions. This method is used when custom code
        /// is written to explore the different Saxon extension functions available. On the
        /// licensed platforms Saxon-PE and Saxon-EE, it returns a set of functions that vary
        /// according to the local license file.
        /// </summary>
        /// <returns>the vendor function set</returns>
        public override BuiltInFunctionSet getVendorFunctionSet()
        {
            if (isLicensedFeature(LicenseFeature.SCHEMA_VALIDATION)) {
                return VendorFunctionSetEE.getInstance();
            } else {
                return base.getVendorFunctionSet();
            }
        }

        /// <summary>
        /// Create a UserFunction instance used to represent a user-defined function
        /// in the stylesheet.
        /// </summary>
        /// <param name="memoFunction">if true the function is to be a memo function</param>
        /// <param name="streamability">the declared streamability class</param>
        /// <returns>the newly created user function object</returns>
        public override UserFunction newUserFunction(bool memoFunction,
            FunctionStreamability streamability)
        {
            // Memo takes precedence: a memo function with declared streamability is still created
            // as a MemoFunction.
            if (memoFunction)
            {
                return new MemoFunction();
            }
            else if (streamability != FunctionStreamability.UNCLASSIFIED)
            {
                return new StreamableUserFunction();
            }
            else
            {
                return new UserFunction();
            }
        }

        /// <summary>
        /// Register a SchemaURIResolver.
        /// </summary>
        /// <param name="resolver">The SchemaURIResolver</param>
        public void setSchemaURIResolver(SchemaURIResolver resolver)
        {
            schemaURIResolver = resolver;
            // Order matters: the resolver is first stored, then given this configuration, so a
            // null argument throws after the stored field has already been cleared.
            resolver.setConfiguration(this);
        }

        public override InvalidityReportGeneratorEE createValidityReporter()
        {
            return new InvalidityReportGeneratorEE(this);
        }

        public override PackageLoaderEE makePackageLoader()
        {
            return new PackageLoaderEE(this);
        }

        /// <summary>
        /// Create a schema compiler
        /// </summary>
        /// <returns>An empty schema compiler</returns>
        public SchemaCompiler newSchemaCompiler()
        {
            SchemaCompiler sc = new SchemaCompiler(this);
            sc.setLanguageVersion(xsdVersion);
            return sc;
        }

        /// <summary>
        /// Set the limits on the number of occurrences for which a counting select pattern should be assumed
        /// to be atomic. This option is relevant only for Saxon-EE, and affected the way the schema validator
        /// is generated.
        /// </summary>
        /// <param name="minimum">The smallest number of occurrences for which <br/>x[n] will be evaluated directly.
        /// The default (and minimum) value is 1.</param>
        /// <param name="maximum">The largest number of occurrences for which <br/>x[n] will be evaluated directly.
        /// The default value is 250.</param>
        public void setOccurrenceLimits(int minimum, int maximum)
        {
            // Requires 1 <= minimum <= maximum; equal values are accepted, for example
            // (5,5).
            if (minimum < 1 || minimum > maximum)
            {
                throw new IllegalArgumentException("Invalid occurrence limits: min<1 or max<min");
            }
            occurrenceLimits = new int[] { minimum, maximum };
        }

        /// <summary>
        /// Get the limits on the number of occurrences for which a counting select pattern should be assumed
        /// to be atomic. This option is relevant only for Saxon-EE, and affected the way the schema validator
        /// is generated.
        /// </summary>
        /// <returns>Integer array containing the minimum [0] and maximum [1] number of occurrences for which
        /// expressions such as x[n] are evaluated directly.</returns>
        public int[] getOccurrenceLimits()
        {
            // Returns the live array, so changes made by the caller alter the limits without any
            // validation.
            return occurrenceLimits;
        }

        /// <summary>
        /// Get the SchemaURIResolver associated with this Configuration. May be null
        /// </summary>
        /// <returns>the SchemaURIResolver</returns>
        public SchemaURIResolver getSchemaURIResolver()
        {
            SchemaURIResolver resolver = schemaURIResolver;
            if (resolver == null)
            {
                // Falls back to the standard resolver, so this returns null only if a null
                // resolver was registered and the standard one were also missing.
                resolver = standardSchemaResolver;
            }
            return resolver;
        }

        public override Schema loadSchema(string absoluteURI)
        {
            // This compiler is not given the configured XSD version, unlike the one built by
            // newSchemaCompiler.
            SchemaCompiler compiler = new SchemaCompiler(this);
            IList<Source> list = new List<Source>(1);
            list.Add(new StreamSource(absoluteURI));
            return compiler.loadSources(list);
        }

        public override void addSchemaSource(Source schemaSource, ErrorReporter errorReporter)
        {
            addSchemaSource(schemaSource, errorReporter, this.newSchemaCompiler());
        }

        public override Schema getSchemaForBuiltInNamespace(NamespaceUri @namespace)
        {
            return
                @namespace == NamespaceUri.FN ? getSchemaForFnNamespace() :
                @namespace == NamespaceUri.XML ? getSchemaForXmlNamespace() :
                @namespace == NamespaceUri.SCHEMA_INSTANCE ? getSchemaForXsiNamespace() :
                null;
        }

        /// <summary>
        /// Add a schema document to the cached schema
        /// </summary>
        /// <param name="schemaSource">The Source of the document containing the schema in XSD format</param>
        /// <param name="errorReporter">An ErrorHandler which is notified of any errors detected in the schema</param>
        /// <param name="compiler">The SchemaCompiler to use.</param>
        public void addSchemaSource(Source schemaSource, ErrorReporter errorReporter,
            SchemaCompiler compiler)
        {
            // Loading is serialised on this configuration, so only one schema document is read and
            // validated at a time through this method.
            lock (this)
            {
                try
                {
                    if (errorReporter != null)
                    {
                        compiler.setErrorReporter(errorReporter);
                    }
                    PipelineConfiguration pipe = makePipelineConfiguration();
                    // The pipeline always gets a reporter: the supplied one, or a fresh default
                    // when none is given; the compiler keeps its own reporter when none is
                    // supplied.
                    pipe.setErrorReporter(errorReporter != null ? errorReporter : makeErrorReporter());
                    pipe.setHostLanguage(Saxon.Api.HostLanguage.XML_SCHEMA);
                    SchemaDocument doc = SchemaReader.read(schemaSource, compiler, null);
                    compiler.validate(doc);
                }
                catch (UncheckedXPathException e)
                {
                    XPathException err = e.getXPathException();
                    // Unchecked failures are turned back into a SchemaException so callers see one
                    // checked exception type; one that already is a SchemaException is rethrown
                    // unchanged.
                    if (err is SchemaException) {
                        throw (SchemaException)err;
                    }
                    throw new SchemaException(err);
                }
            }
        }

        /// <summary>
        /// Get the status of a registered namespace URI
        /// </summary>
        /// <param name="namespace">The namespace URI</param>
        /// <returns>Integer status code: SCHEMA_LOADING_UNDERWAY, SCHEMA_LOADED_SUCCESSFULLY, SCHEMA_LOADED_WITH_ERRORS, or SCHEMA_NAMESPACE_ABSENT</returns>
        public int getNamespaceStatus(NamespaceUri @namespace)
        {
            lock (this)
            {
                return MapUtils.GetOrDefault(namespaceStatus, @namespace, SCHEMA_NAMESPACE_ABSENT);
            }
        }

        /// <summary>
        /// Set the status of a registered namespace URI
        /// </summary>
        /// <param name="namespace">The namespace URI</param>
        /// <param name="status">Integer status code:
        /// SCHEMA_NAMESPACE_ABSENT = 1,
        /// SCHEMA_LOADING_UNDERWAY = 2,
        /// SCHEMA_LOADED_SUCCESSFULLY = 3,
        /// SCHEMA_LOADED_WITH_ERRORS = 4)
        /// </param>
        public void setNamespaceStatus(NamespaceUri @namespace, int status)
        {
            lock (this)
            {
                // Setting the absent status removes the entry rather than storing it, keeping the
                // rule that absent means no entry.
                if (status == SCHEMA_NAMESPACE_ABSENT)
                {
                    namespaceStatus.Remove(@namespace);
                    return;
                }
                MapUtils.Put(namespaceStatus, @namespace, status);
            }
        }

        /// <summary>
        /// Determine whether schema-aware transformation is available for a given namespace, on the assumption
        /// that if it is not, an unprefixed element in this namespace is to be treated as a user extension
        /// instruction
        /// </summary>
        /// <param name="targetNamespace">A namespace</param>
        /// <returns>true if the namespace is known to the configuration (because there is a schema for that
        /// namespace, or because a different schema for the namespace is awaited); false if the namespace
        /// is not known.</returns>
        public override bool isSchemaAvailable(NamespaceUri targetNamespace)
        {
            // Any recorded status counts, including loading underway and loaded with errors.
            return getNamespaceStatus(targetNamespace) != SCHEMA_NAMESPACE_ABSENT;
        }

        public PreparedSchema getCachedSchema(NamespaceUri @namespace)
        {
            return MapUtils.Get(schemaCache, @namespace);
        }

        public void setCachedSchema(NamespaceUri @namespace, PreparedSchema schema)
        {
            MapUtils.Put(schemaCache, @namespace, schema);
        }

        /// <summary>
        /// Try to reduce memory usage by recognizing duplicate schemas
        /// </summary>
        /// <param name="newSchema">a new schema just loaded</param>
        /// <returns>the old instance of the schema, if this is a duplicate of an existing
        /// schema, otherwise the supplied instance</returns>
        public PreparedSchema integrateSchema(PreparedSchema newSchema)
        {
            // The first existing schema that compares equal is returned and the new one is
            // dropped; the scan is linear in the number of distinct schemas kept. There is no lock
            // here, so concurrent calls can add duplicates.
            foreach (PreparedSchema ps in distinctSchemata)
            {
                if (newSchema.compareWith(ps))
                {
                    return ps;
                }
            }
            distinctSchemata.Add(newSchema);
            return newSchema;
        }

        /// <summary>
        /// Locate a schema by its UUID
        /// </summary>
        /// <param name="uuid">the UUID</param>
        /// <returns>the prepared schema with the given UUID, or null if none is found</returns>
        public PreparedSchema getSchemaForUuid(string uuid)
        {
            foreach (PreparedSchema schema in distinctSchemata)
            {
                // Comparing uuid against each stored value means a null uuid throws rather than
                // matching.
                if (uuid.Equals(schema.getUuid()))
                {
                    return schema;
                }
            }
            return null;
        }

        public override ICollection<GlobalParam> getDeclaredSchemaParameters()
        {
            return new HashSet<GlobalParam>();
        }

        /// <summary>
        /// Built lazily on first request and then reused; the lock makes sure only one instance is
        /// built even under concurrent first calls.
        /// </summary>
        public PreparedSchema getSchemaForXmlNamespace() {
            lock (this)
            {
                if (schemaForXml == null)
                {
                    schemaForXml = XMLNamespaceSchema.buildSchema(this);
                }
                return schemaForXml;
            }
        }

        public PreparedSchema getSchemaForXsiNamespace() {
            lock (this)
            {
                if (schemaForXsi == null)
                {
                    schemaForXsi = XSINamespaceSchema.buildSchema(this);
                }
                return schemaForXsi;
            }
        }

        public PreparedSchema getSchemaForFnNamespace() {
            lock (this)
            {
                if (schemaForFn == null)
                {
                    schemaForFn = new FnNamespaceSchema(this).buildSchema();
                }
                return schemaForFn;
            }
        }

        /// <summary>
        /// Offer the Saxon-EE implementation the opportunity to use its custom form of
        /// xsd:validation function
        /// </summary>
        /// <param name="details">details of the function</param>
        /// <param name="arity">arity of the function</param>
        /// <returns>the customized validation function</returns>
        public override SystemFunction getXsdValidatorFunction(BuiltInFunctionSet.Entry details, int arity) {
                XsdValidatorEE fn = new XsdValidatorEE();
                fn.setDetails(details);
                fn.setArity(arity);
                return fn;

        }

        public override Receiver addValidatorToPipeline(ParseOptions options, string systemId, Receiver destination) {
            Schema schema = options.getSchema();
            // With no schema in the options the empty schema is used; a MinimalSchema of any
            // instance is replaced by this configuration's own minimal schema.
            if (schema == null) {
                schema = emptySchema();
            }
            if (schema is MinimalSchema) {
                schema = minimalSchema;
            }
            // A destination that already is a DocumentValidator is returned as is, so the
            // validator is never stacked twice.
            if (schema != null && !(destination is DocumentValidator)) {
                return schema.getDocumentValidator(destination, systemId, options, null);
            } else {
                return destination;
            }
        }

        public override FunctionLibrary loadStubFunctionLibrary(StreamSource jsonSignatures) {
            StubFunctionLibrary library = new StubFunctionLibrary(this);
            library.loadSignatures(jsonSignatures);
            return library;
        }

        /// <summary>
        /// Create a union type as a combination of a set of existing types
        /// </summary>
        /// <returns>a new UserUnionType</returns>
        /// <exception cref="SchemaException"></exception>
        public override UserUnionType makeUserUnionType(IList<AtomicType> memberTypes) {
            // The member references are built by fingerprint before the union exists, keeping the
            // same order as memberTypes.
            IList<TypeReference> refs = new List<TypeReference>(memberTypes.Count);
            foreach (AtomicType t in memberTypes) {
                TypeReference ref1 = new TypeReference(t.getFingerprint(), this, Loc.NONE);
                refs.Add(ref1);
            }

            UserUnionType uut = new UserUnionType(this);
            StringBuilder nameBuilder = new StringBuilder(256);
            // Name members are joined by hyphens in order, for example types a, b and c give the
            // local name "a-b-c" in the anonymous namespace; the same member list therefore always
            // gets the same name and fingerprint.
            string hyph = "";
            foreach (AtomicType t in memberTypes) {
                nameBuilder.append(hyph);
                hyph = "-";
                nameBuilder.append(t.getName());
            }
            string suffix = nameBuilder.ToString();
            StructuredQName nameFingerprint = new StructuredQName("anon", NamespaceUri.ANONYMOUS, suffix);
            uut.setTypeName(nameFingerprint, getNamePool().allocateFingerprint(NamespaceUri.ANONYMOUS, suffix));
            uut.setMemberTypeReferences(refs);
            return uut;
        }

        /// <summary>
        /// Check whether a type is validly derived from another type.
        /// </summary>
        /// <param name="derived"></param>
        /// <param name="base1"></param>
        /// <param name="block"></param>
        /// <throws>SchemaException if derivation is not allowed</throws>

        public override void checkTypeDerivationIsOK(SchemaType derived, SchemaType base1, int block) {
            // A null string from the simple-type check means derivation is allowed; any other
            // string is the error message.
            if (derived.isSimpleType() == true) {
                string ok = UserSimpleType.isTypeDerivationOK((SimpleType)derived, base1, block);
                if (ok != null) {
                    throw new SchemaException(ok);
                }
            } else {
                UserComplexType.checkTypeDerivation((ComplexType)derived, base1, block);
            }
        }

        public override void prepareValidationReporting(XPathContext context, ParseOptions options) {}

        private void allocateInvalidityHandler(ParseOptions validationOptions, ValidationContext vc) {
            // An explicit invalidity handler is used as is. Otherwise the error reporter is chosen
            // in order: from the options, then from the controller, then a new default one, and
            // wrapped as the handler.
            if (validationOptions.getInvalidityHandler() == null) {
                ErrorReporter h = validationOptions.getErrorReporter();
                if (h == null) {
                    Controller checkController = vc.getController();
                    if (checkController != null) {
                        h = checkController.getErrorReporter();
                    } else {
                        h = makeErrorReporter();
                    }
                }
                vc.setInvalidityHandler(new InvalidityHandlerWrappingErrorReporter(h));
            } else {
                vc.setInvalidityHandler(validationOptions.getInvalidityHandler());
            }
        }

        private Receiver allocateAssertionTreeBuilder(Receiver destination, PipelineConfiguration pipe, ValidationContext vc) {
            // Assertion trees are only needed under XSD 1.1, so for other versions the destination
            // passes through unchanged.
            if (xsdVersion == XSD11) {
                bool dropComments = getBooleanProperty(Feature<bool>.ASSERTIONS_CAN_SEE_COMMENTS);
                AssertionTreeBuilder builder = new AssertionTreeBuilder(destination, dropComments);
                builder.setPipelineConfiguration(pipe);
                vc.setAssertionTreeBuilder(builder);
                pipe.setComponent("com.weldelia.ee.validate.AssertionTreeBuilder", builder);
                destination = builder;
            }
            return destination;
        }

        public override Receiver getAnnotationStripper(Receiver destination) {
            return new SkipValidator(destination);
        }

        public override XPathParser newExpressionParser(string language, bool updating, StaticContext env) {
            // Updating parsers are refused without the enterprise XQuery licence bit before any
            // language check, so this applies to every language, not only XQuery.
            if (updating && !isLicensedFeature(LicenseFeature.ENTERPRISE_XQUERY)) {
                throw new IllegalArgumentException("XQuery Update requires a Saxon-EE license");
            }
            if ("XQ".Equals(language)) {
                XQueryParser parser = new XQueryParser(env);
                if (isLicensedFeature(LicenseFeature.ENTERPRISE_XQUERY)) {
                    // A schema compiler is supplied only when the package is schema-aware;
                    // otherwise the extension gets null.
                    SchemaCompiler sc = env.getPackageData().isSchemaAware() ? new SchemaCompiler(this) : null;
                    parser.setParserExtension(new XQueryParserExtensionEE(parser, updating, sc));
                } else if (isLicensedFeature(LicenseFeature.PROFESSIONAL_EDITION)) {
                    parser.setParserExtension(new XQueryParserExtensionPE());
                }
                return parser;
            } else {
                XPathParser parser = base.newExpressionParser(language, updating, env);
                if (isLicensedFeature(LicenseFeature.SCHEMA_VALIDATION)) {
                    parser.setAccelerator(new QuickXPathParser());
                }
                return parser;
            }
        }

        /// <summary>
        /// Create an expression presenter for generating an expression tree
        /// (used for saving a stylesheet in a compiled form, and for debugging)
        /// </summary>
        /// <param name="destination">The destination for saving the expression tree.</param>
        /// <param name="target">The target environment for the export.</param>
        /// <param name="rootPackage">The root package of this stylesheet</param>
        /// <returns>the expression presenter</returns>
        public override ExpressionPresenter newExpressionExporter(
            string target, Stream destination, StylesheetPackage rootPackage)
        {
            checkLicensedFeature(LicenseFeature.ENTERPRISE_XSLT, "stylesheet export", -1);
            ExpressionPresenter ep = new ExpressionPresenter();
            ExpressionPresenter.ExportOptions options = new ExpressionPresenter.ExportOptions();
            options.rootPackage = rootPackage;
            ep.setOptions(options);
            if (target == "JS" || target == "JS2" || target == "JS3") {
                // Export to the JS targets is refused once the root package uses language version
                // 40 or above. JS3 selects target version 3, while JS and JS2 both select version
                // 2.
                if (rootPackage.getHostLanguageVersion() >= 40) {
                    throw new Saxon.Hej.trans.XPathException("Cannot export SEF files to SaxonJS if 4.0 language extensions are enabled");
                }
                options.target = "JS";
                options.targetVersion = target.Equals("JS3") ? 3 : 2;
                PipelineConfiguration pipe = makePipelineConfiguration();
                JSONEmitter emitter = new JSONEmitter(pipe,
                    new UTF8Writer(destination), new Properties());
                ep.init(this, new ExpressionPresenterToJson(emitter, pipe), true);
            } else {
                options.target = target;
                options.targetVersion = 1;
                ep.init(this, new StreamResult(destination), true);
            }
            return ep;
        }

        public override PendingUpdateList newPendingUpdateList(Schema schema) {
            return new PendingUpdateListImpl(schema);
        }

        public override SchemaURIResolver makeSchemaURIResolver(JJ_ResourceResolver resolver)
        {
            StandardSchemaResolver sr = new StandardSchemaResolver(this);
            sr.setResourceResolver(resolver);
            return sr;
        }

        public override Func<SequenceIterator, FocusTrackingIterator> getFocusTrackerFactory(
            Executable exec, bool multithreaded) {
            // An explicit multithreaded request always gets the multithreaded tracker; otherwise
            // all three conditions must hold, including that the executable creates secondary
            // results.
            if (multithreaded ||
                (getBooleanProperty(Feature<bool>.ALLOW_MULTITHREADING) && exec.createsSecondaryResult() && isLicensedFeature(LicenseFeature.ENTERPRISE_XSLT))) {
                return bi => new MultithreadedFocusTrackingIterator(bi);
            } else {
                return bi => new FocusTrackingIterator(bi);
            }
        }

        public void setStreamabilityEnabled(bool enabled) {
            streamabilityEnabled = Optional<bool>.of(enabled);
        }

        public override bool isStreamabilityEnabled() {
            if (!streamabilityEnabled.isPresent()) {
                // Defaults to enabled when either the enterprise XSLT or the enterprise XQuery bit
                // is licensed.
                streamabilityEnabled = Optional<bool>.of(isLicensedFeature(LicenseFeature.ENTERPRISE_XSLT) || isLicensedFeature(LicenseFeature.ENTERPRISE_XQUERY));
            }
            return streamabilityEnabled.@get();
        }

        public override Receiver makeStreamingTransformer(Mode mode, ParameterSet ordinaryParams, ParameterSet tunnelParams, Outputter @out, XPathContext context) {

            checkLicensedFeature(LicenseFeature.ENTERPRISE_XSLT, "streaming", -1);

            PipelineConfiguration pipe = context.getController().makePipelineConfiguration();
            // Assumes the running executable is a PreparedStylesheet whose accumulator registry is
            // the EE type; any other type fails with an invalid-cast exception.
            AccumulatorRegistryEE accRegistry = (AccumulatorRegistryEE) ((PreparedStylesheet) context.getController().getExecutable()).getTopLevelPackage().getAccumulatorRegistry();
            ISet<Accumulator> accs = null;
            if (mode is ModeEE) {
                ISet<Accumulator> modeAccs = ((ModeEE)mode).getAccumulators();
                if (modeAccs != null) {
                    accs = modeAccs;
                }
            }

            // A mode that is not ModeEE, or that has no accumulator set, streams with an empty set
            // of accumulators.
            if (accs == null) {
                accs = new HashSet<Accumulator>();
            }

            WatchManager watchManager = new WatchManager(pipe);

            watchManager.setXPathContext(context);
            watchManager.setOutputter(@out);

            if (accRegistry != null) {
                AccumulatorRegistryEE.registerSelectedAccumulators(watchManager, accs);
            }

            DecomposingFeed feed = new DecomposingFeed(@out, context);
            ApplyTemplatesAction template = new ApplyTemplatesAction(null, feed, context);
            template.setMode(mode.getDeclaringComponent());
            template.setWatchManager(watchManager);
            template.setActualParams(ordinaryParams);
            template.setTunnelParams(tunnelParams);
            // The transformation starts with a single trigger on the document node, and the feed
            // starts applying templates in the given mode from there.
            Watch watch = new Trigger(new ItemTypePattern(NodeKindType.DOCUMENT), template, context);
            watchManager.addWatch(watch, true);

            return new ContentDetector(watchManager);
        }

        public override Expression makeStreamInstruction(Expression hrefExp, Expression body, bool streaming, ParseOptions options, PackageData packageData, Saxon.Hej.s9api.Location location, RetainedStaticContext rsc) {
            if (streaming && isLicensedFeature(LicenseFeature.ENTERPRISE_XSLT)) {
                StreamInstr inst = new StreamInstr(hrefExp, body, options);
                inst.setLocation(location);
                inst.setRetainedStaticContext(rsc);
                // Delete streamability data so we don't check it twice
                if (getBooleanProperty(Feature<bool>.STRICT_STREAMABILITY)) {
                    IList<string> reasons = new List<string>();
                    inst.checkStreamability(reasons, isStreamabilityEnabled(), true);
                    ExpressionTool.clearStreamabilityData(inst);
                }
                // Without package data the instruction is returned as built, without preparation
                // for streaming.
                if (packageData != null) {
                    return inst.prepareForStreaming(packageData);
                }

                return inst;
            } else {
                return base.makeStreamInstruction(hrefExp, body, streaming, options, packageData, location, rsc);
            }
        }

        public override void checkStrictStreamability(XSLTemplate template, Expression body) {
            ContextItemStaticInfoEE info = (ContextItemStaticInfoEE) makeContextItemStaticInfo(template.getMatch().getItemType());
            info.setContextPostureStriding();

            IList<string> reasons = new List<string>();
            var streamability = Streamability.getStreamability(body, info, reasons);
            // Anything that is not grounded is reported as XTSE3430, listing every reason
            // collected; the streamability data is cleared whether or not the check fails.
            if (streamability.getPosture() != Posture.GROUNDED) {
                StringBuilder errorMessage = new StringBuilder("Template rule is not guaranteed-streamable");
                foreach (string reason in reasons) {
                    errorMessage.append("\n  *  ").append(reason);
                }
                template.compileError(errorMessage.ToString(), "XTSE3430");
            }
            ExpressionTool.clearStreamabilityData(body);
        }

        public override bool isStreamedNode(NodeInfo node) {
            return node is FleetingNode;
        }

        public override OptimizerOptions getOptimizerOptions() {
            // Caps whatever options were set to the full EE set, so bits beyond it are never
            // reported as active.
            return optimizerOptions.intersect(OptimizerOptions.FULL_EE_OPTIMIZATION);
        }

        public override OptimizerOptions getPermittedOptimizerOptions() {
            return OptimizerOptions.FULL_EE_OPTIMIZATION;
        }

        public override Optimizer obtainOptimizer() {
            if (!isLicensedFeature(LicenseFeature.SCHEMA_VALIDATION)) {
                return base.obtainOptimizer();
            }
            // The shared optimizer is created once and cached; later changes to optimizerOptions
            // do not reach it. Without the schema-validation licence bit, the base optimizer is
            // used instead.
            if (optimizer == null) {
                optimizer = new OptimizerEE(this);
                optimizer.setOptimizerOptions(optimizerOptions.intersect(OptimizerOptions.FULL_EE_OPTIMIZATION));
            }
            return optimizer;
        }

        public override Optimizer obtainOptimizer(OptimizerOptions options) {
            if (!isLicensedFeature(LicenseFeature.SCHEMA_VALIDATION)) {
                return base.obtainOptimizer(options);
            }
            // A fresh optimizer is created on each call and is never cached, with the requested
            // options capped to the EE set.
            OptimizerEE opt = new OptimizerEE(this);
            opt.setOptimizerOptions(options.intersect(OptimizerOptions.FULL_EE_OPTIMIZATION));

            return opt;
        }

        /// <summary>
        /// Say whether just-in-time compilation is enabled (on the relevant optimizer option).
        /// </summary>
        /// <returns>bool -- as the method name</returns>
        public override bool isJITEnabled() {
            return optimizerOptions.isSet(JIT_OPTION)
            && isLicensedFeature(LicenseFeature.ENTERPRISE_XSLT);
        }

        public override XQueryExpression makeXQueryExpression(Expression exp, QueryModule mainModule, bool streaming) {
            if (isLicensedFeature(LicenseFeature.ENTERPRISE_XQUERY)) {
                XQueryExpressionEE xqee = new XQueryExpressionEE(exp, mainModule, streaming);
                // The code injector, when present, processes the finished expression before it is
                // returned.
                if (mainModule.getCodeInjector() != null) {
                    mainModule.getCodeInjector().process(xqee);
                }
                return xqee;
            } else {
                return base.makeXQueryExpression(exp, mainModule, streaming);
            }
        }

        public override RegularExpression compileRegularExpression(UnicodeString regex, string flags, string hostLanguage, IList<string> warnings) {
            if (optimizerOptions.isSet(REGEX_CACHE_OPTION)) {
                // The counter is a plain long updated without synchronisation, so under concurrent
                // calls the count is approximate; it only feeds the reuse heuristic below.
                regexAttempts++;
                // The key joins host language, flags and pattern, so the same pattern compiled
                // under different flags or for a different host language gets its own entry; for
                // example "XP" + "i" + "=" + "a+" gives "XPi=a+".
                string key = hostLanguage + flags + "=" + regex;
                RegularExpression re = MapUtils.Get(regexCache, key);
                // Two threads that miss at the same time may both compile the pattern; the later
                // put overwrites the earlier entry, and each caller still receives a usable
                // expression.
                if (re == null) {
                    re = base.compileRegularExpression(regex, flags, hostLanguage, warnings);
                    MapUtils.Put(regexCache, key, re);
                    // The cache is judged once, at exactly 1000 entries: if fewer than 5000
                    // compilations were requested by then (fewer than five lookups per distinct
                    // pattern on average), reuse is too low to be worth the memory, so the option
                    // bit is cleared and the cache emptied; later calls take the uncached branch.
                    if (regexCache.Count == 1000 && regexAttempts < 5000L) {
                        // Switch off caching if not much reuse is taking place
                        optimizerOptions = new OptimizerOptions(optimizerOptions.getOptions() & ~REGEX_CACHE_OPTION);
                        regexCache.Clear();
                    }
                }
                return re;
            } else {
                return base.compileRegularExpression(regex, flags, hostLanguage, warnings);
            }
        }

        public override SlotManager makeSlotManager() {
            // A debugger forces the base slot manager regardless of licence.
            if (getDebugger() != null) {
                return base.makeSlotManager();
            }
            if (isLicensedFeature(LicenseFeature.SCHEMA_VALIDATION)) {
                return new SlotManagerEE();
            } else {
                return new SlotManager();
            }
        }

        /// <summary>
        /// Get the multi-threading limit
        /// </summary>
        /// <returns>the maximum number of threads of xsl:result-document to be executed concurrently</returns>
        public int getResultDocumentThreadsLimit() {
            return resultDocumentThreadsLimit;
        }

        /// <summary>
        /// Get the multi-threading factory
        /// </summary>
        /// <returns>the factory object</returns>
        public MultithreadingFactory getMultithreadingFactory() {
            return multithreadingFactory;
        }

        /// <summary>
        /// Set the factory object used to create multi-threaded elements
        /// </summary>
        /// <param name="factory">The factory object to be used.</param>
        public void setMultithreadingFactory(MultithreadingFactory factory) {
            multithreadingFactory = factory;
        }

        public override SequenceIterator getMultithreadedItemMappingIterator(SequenceIterator @base, ItemMappingFunction action) {
            if (isLicensedFeature(LicenseFeature.SCHEMA_VALIDATION) && getBooleanProperty(Feature<bool>.ALLOW_MULTITHREADING)) {
                return multithreadingFactory.makeMultithreadedItemMappingIterator(@base, action);
            } else {
                return base.getMultithreadedItemMappingIterator(@base, action);
            }
        }

        public override GroundedValue makeSequenceExtent(Expression expression, int @ref, XPathContext context) {
            // MAKE_SEARCHABLE chooses a searchable value; every other reference value builds an
            // ordinary grounded sequence, with unchecked errors turned back into XPathException.
            if (@ref == MAKE_SEARCHABLE) {
                return SearchableValue.makeSearchableValue(expression.iterate(context));
            } else {
                try {
                    return SequenceTool.toGroundedValue(expression.iterate(context));
                } catch (UncheckedXPathException e) {
                    throw e.getXPathException();
                }
            }
        }

        public override void declareBuiltInExtensionElementNamespaces() {
            try {
                setExtensionElementCreator(NamespaceUri.SAXON, SaxonElementFactoryEE.FACTORY);
                setExtensionElementCreator(NamespaceUri.SAXON6, Saxon6ElementFactory.FACTORY);
                setExtensionElementCreator(NamespaceUri.of("http://weldelia.com/ns/interactiveXSLT"),
                                           IXSLElementFactory.FACTORY);
            } catch (XPathException e) {
                // Registration failures are rethrown unchecked with only the message, so the
                // original exception type is lost.
                throw new IllegalStateException(e.Message);
            }
        }

        /// <summary>
        /// Create a ContextItemStaticInfo object with the settings registered in this Configuration
        /// </summary>
        /// <param name="itemType">the item type of the context item</param>
        /// <param name="optionality">whether the context item is required, as specified using the relevant enum value</param>
        /// <returns>the initialized ContextItemStaticInfo object</returns>
        public override ContextItemStaticInfo makeContextItemStaticInfo(ItemType itemType, Optionality optionality) {
            return makeContextItemStaticInfo(Saxon.Hej.value.SequenceType.one(itemType), optionality);
        }

        /// <summary>
        /// Create a ContextItemStaticInfo object with the settings registered in this Configuration
        /// </summary>
        /// <param name="seqType">the type of the context item, including cardinality</param>
        /// <param name="optionality">whether the context item is required, as specified using the relevant enum value</param>
        /// <returns>the initialized ContextItemStaticInfo object</returns>
        public override ContextItemStaticInfo makeContextItemStaticInfo(SequenceType seqType, Optionality optionality) {
            if (isLicensedFeature(LicenseFeature.ENTERPRISE_XSLT) || isLicensedFeature(LicenseFeature.ENTERPRISE_XQUERY)) {
                ContextItemStaticInfoEE info = new ContextItemStaticInfoEE(seqType, optionality);
                info.setStrictStreamabilityRules(getBooleanProperty(Feature<bool>.STRICT_STREAMABILITY));
                return info;
            } else {
                return base.makeContextItemStaticInfo(seqType, optionality);
            }
        }

        /// <summary>
        /// Create a ContextItemStaticInfo object with the default settings, as defined for this Configuration
        /// </summary>
        /// <param name="itemType">the item type of the context item</param>
        /// <returns>the initialized ContextItemStaticInfo object</returns>
        public override ContextItemStaticInfo makeContextItemStaticInfo(ItemType itemType) {
            return makeContextItemStaticInfo(itemType, Optionality.REQUIRED);
        }

        /// <summary>
        /// Create a ContextItemStaticInfo object with the default settings
        /// </summary>
        /// <param name="sequenceType">the type of the context item, including cardinality</param>
        /// <returns>the initialized ContextItemStaticInfo object</returns>
        public override ContextItemStaticInfo makeContextItemStaticInfo(SequenceType sequenceType) {
            // Unlike the other overloads this always builds the base type, so it never applies the
            // EE streamability settings.
            return new ContextItemStaticInfo(sequenceType, Optionality.REQUIRED);
        }

        /// <summary>
        /// Get the default ContextItemStaticInfo. This defines the default static type of the context item, used
        /// in the absence of any other information.
        /// </summary>
        /// <returns>the default ContextItemStaticInfo.</returns>
        public override ContextItemStaticInfo getDefaultContextItemStaticInfo() {
            return ContextItemStaticInfoEE.DEFAULT;
        }

        public override SimpleMode makeMode(StructuredQName modeName, CompilerInfo compilerInfo) {
            if (isLicensedFeature(LicenseFeature.ENTERPRISE_XSLT)) {
                return new ModeEE(modeName, compilerInfo);
            } else {
                return new ModePE(modeName);
            }
        }

        public override TemplateRuleEE makeTemplateRule() {
                return new TemplateRuleEE();

        }

        internal override XsdCompiler makeXsdCompiler(Processor proc)
        {
            if (!isLicensedFeature(LicenseFeature.SCHEMA_VALIDATION)) {
                throw new UnsupportedOperationException("Schema processing requires a licensed Saxon-EE configuration");
            }
            return new XsdCompilerEE(proc);
        }

        public override XPathContextMajor.ThreadManager makeThreadManager() {
            if (getBooleanProperty(Feature<bool>.ALLOW_MULTITHREADING)) {
                return multithreadingFactory.makeThreadManager();
            } else {
                // Null means no thread manager when multithreading is disallowed; callers must
                // handle that case.
                return null;
            }
        }
    }
}
