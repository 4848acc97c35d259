namespace Saxon.Hej.query
{
    using System.Collections.Generic;
    using System.IO;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.functions;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.type;

    /// <summary>
    /// The settings a query is compiled with, beyond what its prolog declares: base URI, namespaces, the
    /// required context item type, how library modules are found, where errors go. compileQuery makes an
    /// <see cref="XQueryExpression"/> from the text of a query.
    /// </summary>
    public class StaticQueryContext
    {
        private readonly Configuration config;
        private string baseURI;
        private NamespaceMap userDeclaredNamespaces = NamespaceMap.emptyMap();
        private ItemType requiredContextItemType = AnyItemType.INSTANCE;
        private ModuleURIResolver moduleURIResolver;
        private ErrorReporter errorReporter;
        private CodeInjector codeInjector;
        private int languageVersion = 31;
        private bool updating;

        public StaticQueryContext(Configuration config) : this(config, true)
        {
        }

        /// <summary>A context for the configuration; with initialize set it starts with the settings of the configuration's default context.</summary>
        public StaticQueryContext(Configuration config, bool initialize)
        {
            this.config = config;
            if (initialize)
            {
                copyFrom(config.getDefaultStaticQueryContext());
            }
        }

        /// <summary>Take all settings from another context.</summary>
        public virtual void copyFrom(StaticQueryContext c)
        {
            baseURI = c.baseURI;
            userDeclaredNamespaces = c.userDeclaredNamespaces;
            requiredContextItemType = c.requiredContextItemType;
            moduleURIResolver = c.moduleURIResolver;
            errorReporter = c.errorReporter;
            codeInjector = c.codeInjector;
            languageVersion = c.languageVersion;
            updating = c.updating;
            preLoadedSchema = c.preLoadedSchema;
        }

        public Configuration getConfiguration() => config;

        /// <summary>A new executable for a query compiled with this context.</summary>
        public Executable makeExecutable()
        {
            Executable exec = new Executable(config);
            exec.setSchemaAware(isSchemaAware());
            exec.setHostLanguage(Api.HostLanguage.XQUERY);
            return exec;
        }

        /// <summary>The static base URI of the query, against which relative URIs (of library modules, say) are resolved.</summary>
        public void setBaseURI(string baseURI)
        {
            this.baseURI = baseURI;
        }

        public string getBaseURI() => baseURI;

        /// <summary>Bind a namespace prefix for the query; the prefix "" sets the default element namespace.</summary>
        public void declareNamespace(string prefix, NamespaceUri uri)
        {
            userDeclaredNamespaces = userDeclaredNamespaces.bind(prefix, uri);
        }

        public NamespaceMap getUserDeclaredNamespaces() => userDeclaredNamespaces;

        /// <summary>The type that the context item of the query must have.</summary>
        public void setRequiredContextItemType(ItemType type)
        {
            requiredContextItemType = type;
        }

        public ItemType getRequiredContextItemType() => requiredContextItemType;

        /// <summary>The resolver locating library modules; null for the configured or standard one.</summary>
        public void setModuleURIResolver(ModuleURIResolver resolver)
        {
            moduleURIResolver = resolver;
        }

        /// <summary>The resolver set here, else the one the configuration names (MODULE_URI_RESOLVER), else the standard one.</summary>
        public ModuleURIResolver getModuleURIResolver() =>
            moduleURIResolver ?? config.getFeature(FeatureIndex.getData(Api.Feature.MODULE_URI_RESOLVER.Code)) as ModuleURIResolver
            ?? Version.platform.makeStandardModuleURIResolver(config);

        /// <summary>Where static errors and warnings are reported; null for the configuration's default.</summary>
        public void setErrorReporter(ErrorReporter reporter)
        {
            errorReporter = reporter;
        }

        public ErrorReporter getErrorReporter() => errorReporter;

        public CodeInjector getCodeInjector() => codeInjector;

        /// <summary>The XQuery language level: 31 (3.1) unless set to 40; a version declaration in the query may ask for 4.0 too.</summary>
        public void setLanguageVersion(int version)
        {
            languageVersion = version;
        }

        public int getLanguageVersion() => languageVersion;

        /// <summary>Allow XQuery Update syntax; compiling an updating query needs a licensed edition.</summary>
        public void setUpdatingEnabled(bool updating)
        {
            this.updating = updating;
        }

        public bool isUpdating() => updating;

        /// <summary>Ask for schema-aware processing, which is a licensed feature.</summary>
        public virtual void setSchemaAware(bool aware)
        {
            if (aware)
            {
                config.checkLicensedFeature(Configuration.LicenseFeature.ENTERPRISE_XQUERY, "schema-aware query", -1);
            }
        }

        public virtual bool isSchemaAware() => false;

        private Schema preLoadedSchema;

        /// <summary>The schema made available to "import schema" in queries, or null.</summary>
        public Schema getPreLoadedSchema() => preLoadedSchema;

        /// <summary>Ask for the query to be streamed, which is a licensed feature.</summary>
        public virtual void setStreaming(bool option)
        {
            if (option)
            {
                config.checkLicensedFeature(Configuration.LicenseFeature.ENTERPRISE_XQUERY, "streaming", -1);
            }
        }

        public virtual bool isStreaming() => false;

        /// <summary>Extension functions available to the query beyond the standard ones; none here.</summary>
        public virtual FunctionLibrary getExtensionFunctionLibrary() => null;

        /// <summary>Compile a query; a static error is thrown as an XPathException giving its code and location.</summary>
        public XQueryExpression compileQuery(string query)
        {
            QueryModule mainModule = new QueryModule(this);
            XQueryParser parser = (XQueryParser)config.newExpressionParser("XQ", updating, mainModule);
            if (codeInjector != null)
            {
                parser.setCodeInjector(codeInjector);
            }
            return parser.makeXQueryExpression(query, mainModule, config);
        }

        /// <summary>Compile a query read from a reader, which is consumed but not closed.</summary>
        public XQueryExpression compileQuery(TextReader source) => compileQuery(source.ReadToEnd());

        /// <summary>Compile a query read from a byte stream in the given encoding (null: as the query declares, else UTF-8).</summary>
        public XQueryExpression compileQuery(Stream source, string encoding) =>
            compileQuery(QueryReader.readInputStream(source, encoding, config.getValidCharacterChecker()));

        /// <summary>Compile a library module for use by later queries: separate compilation needs a licensed edition, whose context overrides this.</summary>
        public virtual void compileLibrary(string query)
        {
            config.checkLicensedFeature(Configuration.LicenseFeature.ENTERPRISE_XQUERY, "separate XQuery compilation", -1);
        }

        public virtual void compileLibrary(TextReader source)
        {
            compileLibrary(source.ReadToEnd());
        }

        public virtual void compileLibrary(Stream source, string encoding)
        {
            compileLibrary(QueryReader.readInputStream(source, encoding, config.getValidCharacterChecker()));
        }

        /// <summary>The separately compiled library for a module namespace, or null.</summary>
        public virtual QueryLibrary getCompiledLibrary(NamespaceUri @namespace) => null;

        public virtual IEnumerable<QueryLibrary> getCompiledLibraries() => new List<QueryLibrary>();
    }
}
