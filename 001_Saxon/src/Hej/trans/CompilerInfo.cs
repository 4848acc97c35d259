namespace Saxon.Hej.trans
{
    using System.Collections.Generic;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;

    /// <summary>
    /// The options of a stylesheet compilation: where errors are reported, how modules are
    /// fetched, the values of static parameters, the XSLT version, the default collation, and
    /// the code-generation choices.
    /// </summary>
    public class CompilerInfo
    {
        private readonly Configuration config;
        private ErrorReporter errorReporter;
        private JJ_ResourceResolver resourceResolver;
        private readonly Dictionary<StructuredQName, GroundedValue> parameters = new Dictionary<StructuredQName, GroundedValue>();
        private int xsltVersion = 30;
        private string defaultCollation;
        private bool justInTimeCompilation;
        private string targetEdition;
        private bool assertionsEnabled;
        private Saxon.Hej.expr.parser.CodeInjector codeInjector;
        private Saxon.Hej.expr.parser.OptimizerOptions optimizerOptions;
        private List<query.QueryLibrary> queryLibraries;

        /// <summary>Options starting with the configuration's settings: XSLT version, default collation, assertions and schema-awareness.</summary>
        public CompilerInfo(Configuration config)
        {
            this.config = config;
            targetEdition = config.getEditionCode();
            optimizerOptions = config.getOptimizerOptions();
            xsltVersion = config.getConfigurationProperty(Feature<string>.XSLT_VERSION) == "4.0" ? 40 : 30;
            defaultCollation = config.getConfigurationProperty(Feature<string>.DEFAULT_COLLATION);
            assertionsEnabled = config.getBooleanProperty(Feature<bool>.XSLT_ENABLE_ASSERTIONS);
            setSchemaAware(config.getBooleanProperty(Feature<bool>.XSLT_SCHEMA_AWARE));
        }

        /// <summary>A copy of another set of options.</summary>
        public CompilerInfo(CompilerInfo info)
        {
            config = info.config;
            errorReporter = info.errorReporter;
            resourceResolver = info.resourceResolver;
            parameters = new Dictionary<StructuredQName, GroundedValue>(info.parameters);
            xsltVersion = info.xsltVersion;
            defaultCollation = info.defaultCollation;
            justInTimeCompilation = info.justInTimeCompilation;
            targetEdition = info.targetEdition;
            assertionsEnabled = info.assertionsEnabled;
            codeInjector = info.codeInjector;
            optimizerOptions = info.optimizerOptions;
            preLoadedSchemata = new Dictionary<string, type.Schema>(info.preLoadedSchemata);
            queryLibraries = info.queryLibraries;
            schemaAware = info.schemaAware;
        }

        public Configuration getConfiguration() => config;

        /// <summary>Separately compiled query library modules that saxon:import-query may use, or null if there are none.</summary>
        public IEnumerable<query.QueryLibrary> getQueryLibraries() => queryLibraries;

        /// <summary>Where static errors and warnings go; by default a reporter made by the configuration.</summary>
        public ErrorReporter getErrorReporter() => errorReporter ??= config.makeErrorReporter();

        public void setErrorReporter(ErrorReporter reporter)
        {
            errorReporter = reporter;
        }

        /// <summary>The resolver for xsl:include and xsl:import (and other resources read at compile time), or null for the configuration's.</summary>
        public JJ_ResourceResolver getResourceResolver() => resourceResolver;

        public void setResourceResolver(JJ_ResourceResolver resolver)
        {
            resourceResolver = resolver;
        }

        /// <summary>Supply the value of a static parameter (null removes it).</summary>
        public void setParameter(StructuredQName name, GroundedValue value)
        {
            if (value == null)
            {
                parameters.Remove(name);
            }
            else
            {
                parameters[name] = value;
            }
        }

        public GroundedValue getParameter(StructuredQName name) => parameters.TryGetValue(name, out GroundedValue v) ? v : null;

        public void clearParameters()
        {
            parameters.Clear();
        }

        /// <summary>The XSLT version implemented, times ten: 30, or 40 to enable XSLT 4.0.</summary>
        public int getXsltVersion() => xsltVersion;

        public void setXsltVersion(int version)
        {
            xsltVersion = version;
        }

        /// <summary>The default collation URI when the stylesheet names none, or null for the codepoint collation.</summary>
        public string getDefaultCollation() => defaultCollation;

        public void setDefaultCollation(string collation)
        {
            defaultCollation = collation;
        }

        /// <summary>True if xsl:assert instructions are evaluated (by default they are ignored).</summary>
        public bool isAssertionsEnabled() => assertionsEnabled;

        public void setAssertionsEnabled(bool enabled)
        {
            assertionsEnabled = enabled;
        }

        /// <summary>The tool (tracer, debugger) that processes the compiled code, or null.</summary>
        public Saxon.Hej.expr.parser.CodeInjector getCodeInjector() => codeInjector;

        /// <summary>The optimizations to apply to stylesheets compiled with these options (as far as the edition permits them).</summary>
        public Saxon.Hej.expr.parser.OptimizerOptions getOptimizerOptions() => optimizerOptions;

        public void setOptimizerOptions(Saxon.Hej.expr.parser.OptimizerOptions options)
        {
            optimizerOptions = options;
        }

        public bool isJustInTimeCompilation() => justInTimeCompilation;

        public void setJustInTimeCompilation(bool jit)
        {
            justInTimeCompilation = jit;
        }

        /// <summary>The edition ("HE", "PE", "EE", "JS") for which code is generated.</summary>
        public string getTargetEdition() => targetEdition;

        public void setTargetEdition(string edition)
        {
            targetEdition = edition;
        }

        private readonly packages.PackageLibrary packageLibrary = new packages.PackageLibrary();
        private readonly Dictionary<string, type.Schema> preLoadedSchemata = new Dictionary<string, type.Schema>();

        /// <summary>The library packages that xsl:use-package declarations may name.</summary>
        public packages.PackageLibrary getPackageLibrary() => packageLibrary;

        /// <summary>Make the components of a schema available to a schema-aware compilation, for a schema role ("" by default): a licensed feature.</summary>
        public void preLoadSchema(string role, type.Schema schema)
        {
            config.checkLicensedFeature(Configuration.LicenseFeature.ENTERPRISE_XSLT, "schema-aware XSLT", -1);
            preLoadedSchemata[role] = schema;
        }

        private bool schemaAware;

        /// <summary>Ask for a schema-aware compilation: a licensed feature.</summary>
        public void setSchemaAware(bool aware)
        {
            if (aware)
            {
                config.checkLicensedFeature(Configuration.LicenseFeature.ENTERPRISE_XSLT, "schema-aware XSLT", -1);
            }
            schemaAware = aware;
        }

        public bool isSchemaAware() => schemaAware;

        /// <summary>The schema pre-loaded for a role, or null.</summary>
        public type.Schema getPreLoadedSchema(string role) => preLoadedSchemata.TryGetValue(role, out type.Schema s) ? s : null;

        /// <summary>The pre-loaded schemas, by role.</summary>
        public IDictionary<string, type.Schema> getPreLoadedSchemata() => preLoadedSchemata;
    }
}
