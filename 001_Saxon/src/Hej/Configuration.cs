namespace Saxon.Hej
{
    using System.Collections.Generic;
    using Saxon.Ejava.lang;
    using Saxon.Callbacks;
    using Saxon.Ejavax.xml.transform;
    using Saxon.Hej.@event;
    using Saxon.Hej.expr.sort;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.regex;
    using Saxon.Hej.str;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.value;
    using Saxon.Hej.z;
    using ConversionRules = Saxon.Hej.type.ConversionRules;
    using Properties = Saxon.Ejava.util.Properties;

    /// <summary>
    /// The settings and shared resources (name pool, conversion rules, feature values) that govern
    /// processing. This base class is the open edition: it licenses no feature. Editions that can be
    /// licensed are subclasses.
    /// </summary>
    public class Configuration
    {
        public const int XSD10 = 10;
        public const int XSD11 = 11;

        /// <summary>Codes of the features that a licence can grant; single bits, so they can be combined.</summary>
        public static class LicenseFeature
        {
            public const int SCHEMA_VALIDATION = 1;
            public const int ENTERPRISE_XSLT = 2;
            public const int ENTERPRISE_XQUERY = 4;
            public const int PROFESSIONAL_EDITION = 8;
        }

        private const int WRONG_EDITION_REASON = 6;

        protected NamePool namePool = new NamePool();

        protected TypeHierarchy typeHierarchy;
        private readonly ConversionRules conversionRules = new ConversionRules();
        protected int xsdVersion = XSD11;
        private Logger logger = new StandardLogger();

        /// <summary>Codes of the features that take a boolean value.</summary>
        protected readonly IntHashSet booleanFeatures = new IntHashSet();
        private readonly Dictionary<int, object> featureValues = new Dictionary<int, object>();

        public Configuration()
        {
            foreach (FeatureData f in FeatureIndex.all())
            {
                if (f.type == typeof(bool))
                {
                    booleanFeatures.add(f.code);
                }
            }
            Version.platform.initialize(this);
            defaultXsltCompilerInfo = new trans.CompilerInfo(this);
        }

        public NamePool getNamePool() => namePool;

        /// <summary>The language for numbering and dates when none is given: the DEFAULT_LANGUAGE property, else the current culture's.</summary>
        public string getDefaultLanguage()
        {
            string lang = (string)getFeature(FeatureIndex.getData(Api.Feature.DEFAULT_LANGUAGE.Code));
            global::System.Globalization.CultureInfo ci = global::System.Globalization.CultureInfo.CurrentCulture;
            return lang ?? (ci.Equals(global::System.Globalization.CultureInfo.InvariantCulture) ? "en" : ci.Name);
        }

        /// <summary>The country when none is given: the DEFAULT_COUNTRY property, else the current culture's region.</summary>
        public string getDefaultCountry()
        {
            string country = (string)getFeature(FeatureIndex.getData(Api.Feature.DEFAULT_COUNTRY.Code));
            global::System.Globalization.CultureInfo ci = global::System.Globalization.CultureInfo.CurrentCulture;
            return country ?? (ci.Equals(global::System.Globalization.CultureInfo.InvariantCulture) || ci.IsNeutralCulture ? "US" : new global::System.Globalization.RegionInfo(ci.Name).TwoLetterISORegionName);
        }

        public ConversionRules getConversionRules() => conversionRules;

        /// <summary>The version of XML Schema in use: XSD10 or XSD11.</summary>
        public int getXsdVersion() => xsdVersion;

        public Logger getLogger() => logger;

        public bool isTiming() => getBooleanProperty(Feature<bool>.TIMING);

        public bool isLineNumbering() => getBooleanProperty(Feature<bool>.LINE_NUMBERING);

        /// <summary>True if validation errors in result documents are to be reported as warnings rather than errors.</summary>
        public bool isValidationWarnings() => getBooleanProperty(Feature<bool>.VALIDATION_WARNINGS);

        /// <summary>"HE": the open edition.</summary>
        public virtual string getEditionCode() => "HE";

        /// <summary>The type hierarchy used to relate item types under this configuration; made on first use.</summary>
        public virtual TypeHierarchy getTypeHierarchy() => typeHierarchy ??= new TypeHierarchy(this);

        /// <summary>The static type checker; in XPath 1.0 compatibility mode it applies the 1.0 argument conversions first.</summary>
        public virtual TypeChecker getTypeChecker(bool backwardsCompatible) => new TypeChecker(backwardsCompatible);

        /// <summary>Static information about a context item of the given type, which must be present.</summary>
        public virtual ContextItemStaticInfo makeContextItemStaticInfo(ItemType itemType) => makeContextItemStaticInfo(itemType, Optionality.REQUIRED);

        public virtual ContextItemStaticInfo makeContextItemStaticInfo(ItemType itemType, Optionality optionality) =>
            makeContextItemStaticInfo(SequenceType.one(itemType), optionality);

        public virtual ContextItemStaticInfo makeContextItemStaticInfo(SequenceType sequenceType) => new ContextItemStaticInfo(sequenceType, Optionality.REQUIRED);

        public virtual ContextItemStaticInfo makeContextItemStaticInfo(SequenceType sequenceType, Optionality optionality) =>
            new ContextItemStaticInfo(sequenceType, optionality);

        /// <summary>What is assumed of the context item when nothing is known: any item, possibly absent.</summary>
        public virtual ContextItemStaticInfo getDefaultContextItemStaticInfo() => makeContextItemStaticInfo(AnyItemType.INSTANCE, Optionality.IN_SCOPE);

        /// <summary>The version (31, 40) of the rules by which map keys are compared; this edition follows 3.1.</summary>
        public virtual int getMapSpecVersion() => 31;

        /// <summary>The fn: function library of an XPath language level (31, 40, ...); this edition has the 3.1 set.</summary>
        public virtual functions.registry.BuiltInFunctionSet getXPathFunctionSet(int version) => functions.registry.XPath31FunctionSet.getInstance();

        /// <summary>An iterator applying the mapping function to each item of the base sequence; in this edition, one item after another.</summary>
        public virtual SequenceIterator getMultithreadedItemMappingIterator(SequenceIterator @base, expr.ItemMappingFunction action) =>
            new expr.ItemMappingIterator(@base, action);

        /// <summary>The library of saxon: functions this edition offers.</summary>
        public virtual functions.registry.BuiltInFunctionSet getVendorFunctionSet() => functions.registry.VendorFunctionSetHE.getInstance();

        /// <summary>A new instance of the fn: function with this local name and arity, or null if there is none.</summary>
        public functions.SystemFunction makeSystemFunction(string localName, int arity) => makeSystemFunction(localName, arity, 31);

        /// <summary>A new instance of the fn: function of this name and arity at an XPath language level, or null if there is none.</summary>
        public functions.SystemFunction makeSystemFunction(string localName, int arity, int version)
        {
            try
            {
                return getXPathFunctionSet(version).makeFunction(localName, arity);
            }
            catch (XPathException)
            {
                return null;
            }
        }

        /// <summary>A static context for the function items that getSystemFunction makes; created on first use.</summary>
        protected internal sxpath.IndependentContext staticContextForSystemFunctions;

        /// <summary>The built-in function (fn:, math:, ..., or an xs: constructor) of this name and arity as a function item, or null if there is none.</summary>
        public virtual FunctionItem getSystemFunction(StructuredQName name, int arity)
        {
            lock (builtInExtensionLibraries)
            {
                staticContextForSystemFunctions ??= new sxpath.IndependentContext(this);
            }
            return makeStandardFunctionLibrary(31).getFunctionItem(new SymbolicName.F(name, arity), staticContextForSystemFunctions);
        }

        private readonly functions.IntegratedFunctionLibrary integratedFunctionLibrary = new functions.IntegratedFunctionLibrary();

        /// <summary>The integrated extension functions registered with this configuration (part of every standard function library).</summary>
        public functions.IntegratedFunctionLibrary getIntegratedFunctionLibrary() => integratedFunctionLibrary;

        /// <summary>Adds the libraries that bind calls on external (host-language) functions; this edition has none.</summary>
        public virtual void addExtensionBinders(functions.FunctionLibraryList list)
        {
        }

        private readonly Dictionary<int, functions.FunctionLibraryList> builtInExtensionLibraries = new Dictionary<int, functions.FunctionLibraryList>();

        /// <summary>The libraries of the built-in function namespaces other than fn: (math:, ...) at a language level; made once per level.</summary>
        public functions.FunctionLibraryList getBuiltInExtensionLibraryList(int version)
        {
            lock (builtInExtensionLibraries)
            {
                if (!builtInExtensionLibraries.TryGetValue(version, out functions.FunctionLibraryList list))
                {
                    list = makeBuiltInExtensionLibraryList(version);
                    builtInExtensionLibraries[version] = list;
                }
                return list;
            }
        }

        protected internal virtual functions.FunctionLibraryList makeBuiltInExtensionLibraryList(int version)
        {
            functions.FunctionLibraryList list = new functions.FunctionLibraryList();
            list.addFunctionLibrary(getVendorFunctionSet());
            list.addFunctionLibrary(functions.MathFunctionSet.getInstance(version));
            list.addFunctionLibrary(ma.map.MapFunctionSet.getInstance(version));
            list.addFunctionLibrary(ma.arrays.ArrayFunctionSet.getInstance(version));
            return list;
        }

        /// <summary>
        /// The functions known to a static context at an XPath language level (31, 40, ...): the fn: set of
        /// that level, the other built-in namespaces, the xs: constructor functions, and the extension binders.
        /// A new list each time, so the caller may add its own libraries.
        /// </summary>
        public functions.FunctionLibraryList makeStandardFunctionLibrary(int version)
        {
            functions.FunctionLibraryList list = new functions.FunctionLibraryList();
            list.addFunctionLibrary(getXPathFunctionSet(version));
            list.addFunctionLibrary(getBuiltInExtensionLibraryList(version));
            list.addFunctionLibrary(new functions.ConstructorFunctionLibrary(this));
            list.addFunctionLibrary(integratedFunctionLibrary);
            addExtensionBinders(list);
            return list;
        }

        protected query.StaticQueryContext defaultStaticQueryContext;
        private query.StaticQueryContextFactory staticQueryContextFactory = new query.StaticQueryContextFactory();

        /// <summary>A new static context for compiling queries, starting with this configuration's default settings.</summary>
        public query.StaticQueryContext newStaticQueryContext() => makeStaticQueryContext(true);

        protected internal virtual query.StaticQueryContext makeStaticQueryContext(bool copyFromDefault) =>
            staticQueryContextFactory.newStaticQueryContext(this, copyFromDefault);

        public void setStaticQueryContextFactory(query.StaticQueryContextFactory factory)
        {
            staticQueryContextFactory = factory;
        }

        /// <summary>The static query context whose settings new ones start with.</summary>
        public query.StaticQueryContext getDefaultStaticQueryContext() => defaultStaticQueryContext ??= makeStaticQueryContext(false);

        /// <summary>The compiled form of a query whose body (already optimized) is exp.</summary>
        public virtual query.XQueryExpression makeXQueryExpression(expr.Expression exp, query.QueryModule mainModule, bool streaming) =>
            new query.XQueryExpression(exp, mainModule, streaming);

        /// <summary>The functions XSLT adds to XPath (current, key, document, ...); this edition has the XSLT 3.0 set.</summary>
        public virtual functions.registry.BuiltInFunctionSet getXSLTFunctionSet(int version) => functions.registry.XSLT30FunctionSet.getInstance();

        /// <summary>The functions available in use-when expressions and static variables.</summary>
        public virtual functions.registry.UseWhen30FunctionSet getUseWhenFunctionLibrary(int version) => functions.registry.UseWhen30FunctionSet.getInstance();

        /// <summary>The factory making the elements of stylesheet trees for a compilation.</summary>
        public virtual style.StyleNodeFactory makeStyleNodeFactory(style.Compilation compilation) => new style.StyleNodeFactory(this, compilation);

        /// <summary>A new, empty stylesheet package.</summary>
        public virtual style.StylesheetPackage makeStylesheetPackage() => new style.StylesheetPackage(this);

        /// <summary>Makes the iterators that track the focus in an executable; this edition has no multithreaded kind.</summary>
        public virtual global::System.Func<SequenceIterator, FocusTrackingIterator> getFocusTrackerFactory(expr.instruct.Executable exec, bool multithreaded) =>
            iter => new FocusTrackingIterator(iter);

        /// <summary>True if calls to the function are refused; this edition disables none.</summary>
        public virtual bool isDisabledFunction(StructuredQName functionName) => false;

        /// <summary>The manager of the threads an execution starts (for asynchronous result documents); null, as this edition starts none.</summary>
        public virtual expr.XPathContextMajor.ThreadManager makeThreadManager() => null;

        /// <summary>A new template rule, of the kind this edition uses.</summary>
        public virtual expr.instruct.TemplateRule makeTemplateRule() => new expr.instruct.TemplateRule();

        /// <summary>A new mode of a stylesheet, of the kind this edition uses.</summary>
        public virtual trans.SimpleMode makeMode(om.StructuredQName modeName, trans.CompilerInfo compilerInfo) => new trans.SimpleMode(modeName);

        /// <summary>The options stylesheet compilations start from.</summary>
        public trans.CompilerInfo getDefaultXsltCompilerInfo() => defaultXsltCompilerInfo ??= new trans.CompilerInfo(this);

        protected trans.CompilerInfo defaultXsltCompilerInfo;

        /// <summary>
        /// A parser for expressions of a language: "XP" for XPath, "PATTERN" for XSLT match patterns, "XQ" for XQuery. Updating expressions need a licensed edition.
        /// </summary>
        public virtual XPathParser newExpressionParser(string language, bool updating, expr.StaticContext env)
        {
            if (updating)
            {
                checkLicensedFeature(LicenseFeature.ENTERPRISE_XQUERY, "XQuery Update", -1);
            }
            if (language == "XP")
            {
                return new XPathParser(env);
            }
            if (language == "PATTERN")
            {
                return new pattern.PatternParser(env);
            }
            if (language == "XQ")
            {
                return new query.XQueryParser(env);
            }
            throw new IllegalArgumentException("Unknown expression language " + language);
        }

        /// <summary>True if template rules are compiled when first used; not in this edition.</summary>
        public virtual bool isJITEnabled() => false;

        /// <summary>The optimizer options requested.</summary>
        protected OptimizerOptions optimizerOptions = OptimizerOptions.FULL_EE_OPTIMIZATION;

        /// <summary>The shared optimizer, made on first request.</summary>
        protected Optimizer optimizer;

        /// <summary>The optimizer options in force: those requested that the edition permits.</summary>
        public virtual OptimizerOptions getOptimizerOptions() => optimizerOptions.intersect(getPermittedOptimizerOptions());

        /// <summary>The options that this edition's optimizer may act on: in this edition, none.</summary>
        public virtual OptimizerOptions getPermittedOptimizerOptions() => new OptimizerOptions(0);

        /// <summary>The shared optimizer, with the options in force.</summary>
        public virtual Optimizer obtainOptimizer()
        {
            if (optimizer == null)
            {
                optimizer = new Optimizer(this);
                optimizer.setOptimizerOptions(getOptimizerOptions());
            }
            return optimizer;
        }

        /// <summary>A new optimizer using the given options, as far as the edition permits them.</summary>
        public virtual Optimizer obtainOptimizer(OptimizerOptions options)
        {
            Optimizer opt = new Optimizer(this);
            opt.setOptimizerOptions(options.intersect(getPermittedOptimizerOptions()));
            return opt;
        }

        public virtual bool isLicensedFeature(int feature) => false;

        /// <summary>Throws a LicenseException: no licensed feature is available in this edition.</summary>
        public virtual void checkLicensedFeature(int feature, string name, int localLicenseId)
        {
            throw new LicenseException("Requested feature (" + name + ") requires a licensed edition, but the current Configuration is the open edition", WRONG_EDITION_REASON);
        }

        /// <summary>A property of the licence; null, as there is no licence.</summary>
        public virtual string getLicenseFeature(string name) => null;

        /// <summary>The properties of the licence; null, as there is no licence.</summary>
        public virtual Properties getLicenseFeatures() => null;

        /// <summary>Register the licence of a dependent module; none can be registered here, so the result is -1, no local licence.</summary>
        public virtual int registerLocalLicense(string dmk) => -1;

        /// <summary>Report that an operation needs an edition with more capabilities than this one.</summary>
        protected internal virtual void needEnterpriseEdition()
        {
            throw new UnsupportedOperationException("This operation requires a licensed edition of the processor with an enterprise configuration");
        }

        public virtual bool isFeatureAllowedBySecondaryLicense(int localLicenseId, int feature) => false;

        /// <summary>Whether streamability analysis is done; never in this edition, which has no streaming.</summary>
        public virtual bool isStreamabilityEnabled() => false;

        /// <summary>A filter removing type annotations from the events sent to the destination; here, where nodes carry none, the destination itself.</summary>
        public virtual Receiver getAnnotationStripper(Receiver destination) => destination;

        /// <summary>A dynamic context for conversions done outside any query or transformation.</summary>
        public virtual expr.XPathContext getConversionContext() => new Controller(this).newXPathContext();

        private readonly tree.util.DocumentNumberAllocator documentNumberAllocator = new tree.util.DocumentNumberAllocator();

        public tree.util.DocumentNumberAllocator getDocumentNumberAllocator() => documentNumberAllocator;

        /// <summary>Check that a type may be derived from another when the derivations in block are blocked;
        /// a SchemaException if not. Only built-in types exist here, each of which makes the check itself.</summary>
        public virtual void checkTypeDerivationIsOK(SchemaType derived, SchemaType baseType, int block) => derived.checkTypeDerivationIsOK(baseType, block);

        /// <summary>The implementation of fn:xsd-validator; schema validation needs a licensed edition.</summary>
        public virtual functions.SystemFunction getXsdValidatorFunction(functions.registry.BuiltInFunctionSet.Entry details, int arity)
        {
            needEnterpriseEdition();
            return null;
        }

        /// <summary>A new pending update list, for the changes of an updating expression; XQuery Update needs a licensed edition.</summary>
        public virtual expr.PendingUpdateList newPendingUpdateList(Schema schema)
        {
            needEnterpriseEdition();
            return null;
        }

        /// <summary>A schema compiler for the processor; schema processing needs a licensed edition.</summary>
        internal virtual s9api.XsdCompiler makeXsdCompiler(s9api.Processor proc)
        {
            needEnterpriseEdition();
            return null;
        }

        /// <summary>A new slot manager, for the local variables of an expression or function.</summary>
        public virtual expr.SlotManager makeSlotManager() => debugger == null ? new expr.SlotManager() : debugger.makeSlotManager();

        private expr.instruct.Debugger debugger;

        /// <summary>The debugger attached to the configuration, which then supplies the slot managers; null if none.</summary>
        public expr.instruct.Debugger getDebugger() => debugger;

        /// <summary>The schema of the built-in types only; an edition that validates puts its own in place.</summary>
        protected internal type.Schema minimalSchema = new type.MinimalSchema();

        /// <summary>The schema holding no user-defined components.</summary>
        public type.Schema emptySchema() => minimalSchema;

        /// <summary>A loader for packages exported from this edition.</summary>
        public virtual trans.PackageLoaderHE makePackageLoader() => new trans.PackageLoaderHE(this);


        /// <summary>Share the licence state of another configuration; there is none to share here.</summary>
        public virtual void importLicenseDetails(Configuration other)
        {
        }

        public virtual void disableLicensing()
        {
        }

        public virtual void displayLicenseMessage()
        {
        }

        /// <summary>A new user-defined function; the editions make memo and streamable functions of their own kinds.</summary>
        public virtual expr.instruct.UserFunction newUserFunction(bool memoFunction, FunctionStreamability streamability) => new expr.instruct.UserFunction();

        /// <summary>A new registry of the accumulators of a package.</summary>
        public virtual expr.accum.AccumulatorRegistry makeAccumulatorRegistry() => new expr.accum.AccumulatorRegistry();

        /// <summary>The instruction of xsl:source-document; streamed processing needs a licensed edition, so here the document is built in full.</summary>
        public virtual expr.Expression makeStreamInstruction(expr.Expression hrefExp, expr.Expression body, bool streaming, ParseOptions options,
            expr.PackageData packageData, s9api.Location location, expr.RetainedStaticContext rsc)
        {
            expr.instruct.SourceDocument sd = new expr.instruct.SourceDocument(hrefExp, body, options);
            sd.setLocation(location);
            sd.setRetainedStaticContext(rsc);
            return sd;
        }

        /// <summary>A receiver applying templates to a streamed document: streaming is licensed, so this throws a LicenseException.</summary>
        public virtual Receiver makeStreamingTransformer(trans.Mode mode, expr.instruct.ParameterSet ordinaryParams, expr.instruct.ParameterSet tunnelParams,
            Outputter @out, expr.XPathContext context)
        {
            checkLicensedFeature(LicenseFeature.ENTERPRISE_XSLT, "streaming", -1);
            return null;
        }

        /// <summary>Check a template rule of a streamable mode against the strict streamability rules; there is no streaming here, so nothing to check.</summary>
        public virtual void checkStrictStreamability(style.XSLTemplate template, expr.Expression body)
        {
        }

        /// <summary>Whether the node is one of a streamed document; streaming is not offered here.</summary>
        public virtual bool isStreamedNode(NodeInfo node) => false;

        /// <summary>The value of an expression, grounded; ref says how it will be used, which this edition does not exploit.</summary>
        public virtual GroundedValue makeSequenceExtent(expr.Expression expression, int @ref, expr.XPathContext context)
        {
            try
            {
                return SequenceTool.toGroundedValue(expression.iterate(context));
            }
            catch (UncheckedXPathException e)
            {
                throw e.getXPathException();
            }
        }

        /// <summary>A saxon: function that the vendor function set in use lacks, or null: this edition has no others.</summary>
        public virtual functions.SystemFunction bindSaxonExtensionFunction(string localName, int arity) => null;

        /// <summary>The XQuery Update functions; updates need a licensed edition.</summary>
        public virtual functions.registry.BuiltInFunctionSet getXQueryUpdateFunctionSet(int version)
        {
            checkLicensedFeature(LicenseFeature.ENTERPRISE_XQUERY, "XQuery Update", -1);
            return null;
        }

        /// <summary>A new instance of the XSLT 4.0 function of this name and arity, or null: this edition has no 4.0 functions.</summary>
        public virtual functions.SystemFunction makeSystemFunction40(string localName, int arity) => null;

        /// <summary>The built-in record type of this name, or null: this edition names none.</summary>
        public virtual ItemType getBuiltInRecordType(string localName) => null;

        /// <summary>Whether an extension instruction of this name is available; this edition has none.</summary>
        public virtual bool isExtensionElementAvailable(StructuredQName qName) => false;

        /// <summary>The reader of configuration files for this edition.</summary>
        protected internal virtual trans.ConfigurationReader makeConfigurationReader() => new trans.ConfigurationReader();

        /// <summary>Apply the settings of a configuration file to this configuration.</summary>
        public void readConfigurationFile(Source source) => makeConfigurationReader().readConfiguration(source, this);

        /// <summary>The global parameters of schema-aware queries declared by the configuration: none here.</summary>
        public virtual ICollection<expr.instruct.GlobalParam> getDeclaredSchemaParameters() => new List<expr.instruct.GlobalParam>();

        /// <summary>Whether a schema for the namespace is loaded or awaited; this edition loads no schemas.</summary>
        public virtual bool isSchemaAvailable(NamespaceUri targetNamespace) => false;

        /// <summary>The schema of a namespace the processor defines itself (xml:, xsi:, fn:), or null: this edition has no schemas.</summary>
        public virtual Schema getSchemaForBuiltInNamespace(NamespaceUri @namespace) => null;

        /// <summary>Load a schema document; schema processing needs a licensed edition.</summary>
        public virtual Schema loadSchema(string absoluteURI)
        {
            needEnterpriseEdition();
            return null;
        }

        /// <summary>Add the schema of a schema document to the configuration; schema processing needs a licensed edition.</summary>
        public virtual void addSchemaSource(Source schemaSource, ErrorReporter errorReporter)
        {
            needEnterpriseEdition();
        }

        /// <summary>A resolver of schema locations that uses the given resource resolver; schema processing needs a licensed edition.</summary>
        public virtual SchemaURIResolver makeSchemaURIResolver(JJ_ResourceResolver resolver)
        {
            needEnterpriseEdition();
            return null;
        }

        /// <summary>A union of atomic types; user-defined types need a licensed edition.</summary>
        public virtual UnionType makeUserUnionType(IList<AtomicType> memberTypes)
        {
            needEnterpriseEdition();
            return null;
        }

        /// <summary>A receiver validating the document sent to it before passing it on; validation needs a licensed edition.</summary>
        public virtual Receiver addValidatorToPipeline(ParseOptions options, string systemId, Receiver destination)
        {
            needEnterpriseEdition();
            return null;
        }

        /// <summary>Set up the reporting of validation errors for a validation about to start; validation needs a licensed edition.</summary>
        public virtual void prepareValidationReporting(expr.XPathContext context, ParseOptions options)
        {
            needEnterpriseEdition();
        }

        /// <summary>A library of functions known only by the signatures in a JSON document; these need a licensed edition.</summary>
        public virtual functions.FunctionLibrary loadStubFunctionLibrary(Ejavax.xml.transform.stream.StreamSource jsonSignatures)
        {
            needEnterpriseEdition();
            return null;
        }

        /// <summary>A presenter writing a compiled package for export; export is a licensed feature, so this throws a LicenseException.</summary>
        public virtual trace.ExpressionPresenter newExpressionExporter(string target, global::System.IO.Stream destination, style.StylesheetPackage rootPackage)
        {
            checkLicensedFeature(LicenseFeature.ENTERPRISE_XSLT, "stylesheet export", -1);
            return null;
        }

        /// <summary>A new Configuration of the class with this name (the class must be a Configuration with a constructor taking no arguments).</summary>
        public static Configuration instantiateConfiguration(string className, ClassLoader classLoader) =>
            (Configuration)Version.platform.getDefaultDynamicLoader().getInstance(className, classLoader);

        /// <summary>An instance of the class a property names, which must be of the required type; IllegalArgumentException if not.</summary>
        protected object instantiateClassName(string propertyName, object value, global::System.Type requiredClass)
        {
            object instance = Version.platform.getDefaultDynamicLoader().getInstance(requireString(propertyName, value), null);
            if (!requiredClass.IsInstanceOfType(instance))
            {
                throw new IllegalArgumentException(propertyName + " must name a class of type " + requiredClass.Name);
            }
            return instance;
        }

        /// <summary>A checker of the characters allowed in XML documents of the XML version in use.</summary>
        public IntPredicateProxy getValidCharacterChecker()
        {
            if ("1.1".Equals(getConfigurationProperty(Feature<string>.XML_VERSION)))
            {
                return IntPredicateLambda.of(c => (c >= 1 && c <= 0xD7FF) || (c >= 0xE000 && c <= 0xFFFD) || (c >= 0x10000 && c <= 0x10FFFF));
            }
            return IntPredicateLambda.of(c => c == 0x9 || c == 0xA || c == 0xD || (c >= 0x20 && c <= 0xD7FF)
                || (c >= 0xE000 && c <= 0xFFFD) || (c >= 0x10000 && c <= 0x10FFFF));
        }

        private JJ_ResourceResolver resourceResolver = new CatalogResourceResolver();

        /// <summary>The resolver asked first for documents, schemas and other resources; by default a catalog resolver with no catalogs.</summary>
        public JJ_ResourceResolver getResourceResolver() => resourceResolver;

        public void setResourceResolver(JJ_ResourceResolver resolver)
        {
            resourceResolver = resolver;
        }

        /// <summary>
        /// An ActiveSource that delivers the document of a Source that is neither active nor a node
        /// (a StreamSource, say), as the platform makes one; null if the platform does not recognize the Source.
        /// </summary>
        public virtual ActiveSource resolveSource(Source source, ParseOptions options, Configuration config) =>
            Version.platform.resolveSource(source, options, config);

        /// <summary>The regex engine used unless the flags choose one: "N" .NET, "J" the Java-style engine; else (null) the XPath engine.</summary>
        public string getDefaultRegexEngine() => (string)getFeature(FeatureIndex.getData(Api.Feature.DEFAULT_REGEX_ENGINE.Code));

        /// <summary>
        /// Compile a regular expression of XPath/XSD syntax for the host language (for example "XP" or "XSD11").
        /// Warnings, if a list is given, are added to it. Throws XPathException if the expression or flags are invalid.
        /// </summary>
        public virtual RegularExpression compileRegularExpression(UnicodeString regex, string flags, string hostLanguage, IList<string> warnings) =>
            Version.platform.compileRegularExpression(this, regex, flags, hostLanguage, warnings);

        private const string UCA_COLLATION_URI = "http://www.w3.org/2013/collation/UCA";
        private const string SAXON_COLLATION_URI = "http://saxon.sf.net/collation";
        private readonly Dictionary<string, StringCollator> collations = new Dictionary<string, StringCollator>();

        /// <summary>
        /// The collation a URI names: codepoint for null or the codepoint URI, a UCA collation, or a collation whose
        /// query parameters (separated by ';' or '&amp;') the platform interprets. Null if the URI names no known collation;
        /// throws XPathException if the parameters are in error.
        /// </summary>
        public StringCollator getCollation(string collationURI)
        {
            if (collationURI == null || collationURI == NamespaceConstant.CODEPOINT_COLLATION_URI)
            {
                return CodepointCollator.getInstance();
            }
            lock (collations)
            {
                if (collations.TryGetValue(collationURI, out StringCollator known))
                {
                    return known;
                }
            }
            int q = collationURI.IndexOf('?');
            string baseURI = q < 0 ? collationURI : collationURI.Substring(0, q);
            StringCollator collator = null;
            if (collationURI == HtmlAsciiCaseInsensitiveCollator.URI)
            {
                collator = new HtmlAsciiCaseInsensitiveCollator();
            }
            else if (baseURI == UCA_COLLATION_URI)
            {
                collator = Version.platform.makeUcaCollator(collationURI, this);
            }
            else if (baseURI == SAXON_COLLATION_URI)
            {
                Properties props = new Properties();
                if (q >= 0)
                {
                    foreach (string param in collationURI.Substring(q + 1).Split(';', '&'))
                    {
                        int eq = param.IndexOf('=');
                        if (eq > 0)
                        {
                            props.setProperty(param.Substring(0, eq), global::System.Uri.UnescapeDataString(param.Substring(eq + 1)));
                        }
                    }
                }
                collator = Version.platform.makeCollation(this, props, collationURI);
            }
            if (collator != null)
            {
                lock (collations)
                {
                    collations[collationURI] = collator;
                }
            }
            return collator;
        }

        private CollectionFinder collectionFinder;

        /// <summary>Finds the collections that collection URIs name; the platform installs the standard one.</summary>
        public CollectionFinder getCollectionFinder() => collectionFinder;

        public void setCollectionFinder(CollectionFinder finder)
        {
            collectionFinder = finder;
        }

        private LocalizerFactory localizerFactory;

        /// <summary>Supplies numberers for each language; the platform installs its own.</summary>
        public LocalizerFactory getLocalizerFactory() => localizerFactory;

        public void setLocalizerFactory(LocalizerFactory factory)
        {
            localizerFactory = factory;
        }

        /// <summary>The options for parsing source documents, as this configuration's features set them.</summary>
        public ParseOptions getParseOptions() => new ParseOptions()
            .withSchemaValidationMode((int)getFeature(FeatureIndex.getData(Api.Feature.SCHEMA_VALIDATION.Code)))
            .withDTDValidationMode(isOn(Api.Feature.DTD_VALIDATION) ? Validation.STRICT : Validation.SKIP)
            .withExpandAttributeDefaults(isOn(Api.Feature.EXPAND_ATTRIBUTE_DEFAULTS))
            .withUseXsiSchemaLocation(isOn(Api.Feature.USE_XSI_SCHEMA_LOCATION))
            .withXIncludeAware(isOn(Api.Feature.XINCLUDE))
            .withAddCommentsAfterValidationErrors(isOn(Api.Feature.VALIDATION_COMMENTS))
            .withSpaceStrippingRule(getFeature(FeatureIndex.getData(Api.Feature.STRIP_WHITESPACE.Code)) switch
            {
                "all" => AllElementsSpaceStrippingRule.INSTANCE,
                "none" => NoElementsSpaceStrippingRule.INSTANCE,
                _ => IgnorableSpaceStrippingRule.INSTANCE
            });

        private bool isOn(Api.Feature feature) => (bool)getFeature(FeatureIndex.getData(feature.Code));

        public PipelineConfiguration makePipelineConfiguration() => new PipelineConfiguration(this);

        /// <summary>The serialization properties used where none are given: a new set with no property set.</summary>
        public serialize.SerializationProperties obtainDefaultSerializationProperties() => new serialize.SerializationProperties();

        private serialize.SerializerFactory serializerFactory;

        /// <summary>The factory that builds serialization pipelines for this configuration.</summary>
        public serialize.SerializerFactory getSerializerFactory() => serializerFactory ??= new serialize.SerializerFactory(this);

        public void setSerializerFactory(serialize.SerializerFactory factory)
        {
            serializerFactory = factory;
        }

        /// <summary>A new error reporter of the default kind, writing to this configuration's logger.</summary>
        public ErrorReporter makeErrorReporter() => new StandardErrorReporter(logger);

        /// <summary>A new handler that writes a validation report as XML; the edition may supply its own kind.</summary>
        public virtual InvalidityReportGenerator createValidityReporter() => new InvalidityReportGenerator(this);

        private readonly tree.tiny.TreeStatistics treeStatistics = new tree.tiny.TreeStatistics();

        /// <summary>The statistics used to size the tiny trees built for each purpose.</summary>
        public tree.tiny.TreeStatistics getTreeStatistics() => treeStatistics;

        public bool getBooleanProperty(Feature<bool> feature) => (bool)getFeature(feature.data);

        public T getConfigurationProperty<T>(Feature<T> feature) => (T)getFeature(feature.data);

        public void setConfigurationProperty<T>(Feature<T> feature, T value)
        {
            setFeature(feature.data, value);
        }

        /// <summary>The value of the feature with this URI.</summary>
        public object getConfigurationProperty(string name) => getFeature(requireFeature(name));

        /// <summary>Set the feature with this URI. Throws IllegalArgumentException if there is no such feature or the value is of the wrong type.</summary>
        public virtual void setConfigurationProperty(string name, object value)
        {
            setFeature(requireFeature(name), value);
        }

        private static FeatureData requireFeature(string name)
        {
            FeatureData data = FeatureIndex.getData(name);
            if (data == null)
            {
                throw new IllegalArgumentException("Unknown configuration property " + name);
            }
            return data;
        }

        public virtual void setFeature(FeatureData feature, object value)
        {
            string name = feature.uri;
            if (booleanFeatures.contains(feature.code))
            {
                bool b = requireBoolean(name, value);
                if (feature.code == Api.Feature.XQUERY_ALLOW_UPDATE.Code)
                {
                    getDefaultStaticQueryContext().setUpdatingEnabled(b);
                }
                else if (feature.code == Api.Feature.XQUERY_SCHEMA_AWARE.Code)
                {
                    getDefaultStaticQueryContext().setSchemaAware(b);
                }
                internalSetBooleanProperty(feature.code, name, b);
            }
            else if (feature.type == typeof(int))
            {
                featureValues[feature.code] = requireInteger(name, value);
            }
            else if (feature.code == Feature<string>.XSD_VERSION.code)
            {
                string v = requireString(name, value);
                if (v != "1.0" && v != "1.1")
                {
                    throw new IllegalArgumentException("XSD version must be \"1.0\" or \"1.1\"");
                }
                xsdVersion = v == "1.0" ? XSD10 : XSD11;
                featureValues[feature.code] = v;
            }
            else if (feature.code == Feature<string>.XML_VERSION.code)
            {
                string v = requireString(name, value);
                if (v != "1.0" && v != "1.1")
                {
                    throw new IllegalArgumentException("XML version must be \"1.0\" or \"1.1\"");
                }
                featureValues[feature.code] = v;
            }
            else if (feature.code == Api.Feature.RESOURCE_RESOLVER.Code)
            {
                resourceResolver = value as JJ_ResourceResolver ?? throw new IllegalArgumentException(name + " must be a resource resolver");
            }
            else if (feature.code == Api.Feature.SCHEMA_VALIDATION_MODE.Code)
            {
                string mode = requireString(name, value);
                featureValues[Api.Feature.SCHEMA_VALIDATION.Code] = Validation.getCode(mode);
                featureValues[feature.code] = mode;
            }
            else if (feature.code == Api.Feature.STRIP_WHITESPACE.Code)
            {
                string v = requireString(name, value);
                if (v != "all" && v != "none" && v != "ignorable")
                {
                    throw new IllegalArgumentException(name + " must be \"all\", \"none\" or \"ignorable\"");
                }
                featureValues[feature.code] = v;
            }
            else if (feature.code == Api.Feature.XQUERY_VERSION.Code)
            {
                string v = requireString(name, value);
                getDefaultStaticQueryContext().setLanguageVersion(v == "4.0" ? 40 : 31);
                featureValues[feature.code] = v;
            }
            else if (feature.code == Api.Feature.XQUERY_DEFAULT_ELEMENT_NAMESPACE.Code)
            {
                string v = requireString(name, value);
                getDefaultStaticQueryContext().declareNamespace("", NamespaceUri.of(v));
                featureValues[feature.code] = v;
            }
            else if (feature.code == Api.Feature.TREE_MODEL_NAME.Code)
            {
                string v = requireString(name, value);
                featureValues[Api.Feature.TREE_MODEL.Code] = v switch
                {
                    "linkedTree" => 0,
                    "tinyTree" => 1,
                    "tinyTreeCondensed" => 2,
                    _ => throw new IllegalArgumentException(name + " must be \"linkedTree\", \"tinyTree\" or \"tinyTreeCondensed\"")
                };
                featureValues[feature.code] = v;
            }
            else if (feature.code == Api.Feature.COLLECTION_FINDER.Code)
            {
                collectionFinder = value as CollectionFinder ?? throw new IllegalArgumentException(name + " must be a CollectionFinder");
            }
            else if (feature.code == Api.Feature.CONFIGURATION_FILE.Code)
            {
                readConfigurationFile(new Ejavax.xml.transform.stream.StreamSource(requireString(name, value)));
                featureValues[feature.code] = value;
            }
            else if (feature.code == Api.Feature.STANDARD_ERROR_OUTPUT_FILE.Code)
            {
                logger = new StandardLogger(new global::System.IO.StreamWriter(requireString(name, value), true));
                featureValues[feature.code] = value;
            }
            else if (feature.code == Api.Feature.NAME_POOL.Code)
            {
                namePool = value as NamePool ?? throw new IllegalArgumentException(name + " must be a NamePool");
            }
            else if (feature.type == typeof(string))
            {
                featureValues[feature.code] = requireString(name, value);
            }
            else
            {
                featureValues[feature.code] = value;
            }
        }

        protected internal virtual object getFeature(FeatureData feature)
        {
            if (feature.code == Api.Feature.NAME_POOL.Code)
            {
                return namePool;
            }
            if (feature.code == Api.Feature.RESOURCE_RESOLVER.Code)
            {
                return resourceResolver;
            }
            if (feature.code == Api.Feature.COLLECTION_FINDER.Code)
            {
                return collectionFinder;
            }
            return featureValues.TryGetValue(feature.code, out object v) ? v : feature.defaultValue;
        }

        protected void internalSetBooleanProperty(int code, string name, bool value)
        {
            featureValues[code] = value;
        }

        /// <summary>The value as a boolean: a bool, or one of the strings true/false, yes/no, on/off, 1/0.</summary>
        public static bool requireBoolean(string propertyName, object value)
        {
            if (value is bool b)
            {
                return b;
            }
            if (value is string s)
            {
                switch (s.Trim())
                {
                    case "true": case "yes": case "on": case "1":
                        return true;
                    case "false": case "no": case "off": case "0":
                        return false;
                }
            }
            throw new IllegalArgumentException(propertyName + " must be a boolean, or the string \"true\" or \"false\"");
        }

        /// <summary>The value as an integer: an int, or a string holding one.</summary>
        public static int requireInteger(string propertyName, object value)
        {
            if (value is int i)
            {
                return i;
            }
            if (value is string s && int.TryParse(s.Trim(), out int n))
            {
                return n;
            }
            throw new IllegalArgumentException(propertyName + " must be an integer");
        }

        public static string requireString(string propertyName, object value)
        {
            if (value is string s)
            {
                return s;
            }
            throw new IllegalArgumentException(propertyName + " must be a string");
        }
    }
}
