namespace Saxon.Hej.sxpath
{
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.functions;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;

    /// <summary>
    /// The settable parts of a static context shared by the concrete contexts for free-standing XPath
    /// expressions: configuration and package, base URI, defaults, language level, and where warnings go.
    /// Subclasses supply the namespace bindings.
    /// </summary>
    public abstract class AbstractStaticContext : StaticContext
    {
        /// <summary>Receives the warnings found while compiling.</summary>
        public delegate void WarningHandler(string message, string errorCode, Location locator);

        private readonly Configuration config;
        private PackageData packageData;
        private bool ownPackageData = true;
        private string baseURI;
        private string defaultCollationName = NamespaceConstant.CODEPOINT_COLLATION_URI;
        private NamespaceUri defaultFunctionNamespace = NamespaceUri.FN;
        private NamespaceUri defaultElementNamespace = NamespaceUri.NULL;
        private int xpathLanguageLevel = 31;
        private bool backwardsCompatible;
        private Location containingLocation = Loc.NONE;
        private WarningHandler warningHandler;
        private FunctionLibrary functionLibrary;

        protected AbstractStaticContext(Configuration config)
        {
            this.config = config;
            packageData = new PackageData(config);
            defaultCollationName = config.getConfigurationProperty(Feature<string>.DEFAULT_COLLATION) ?? NamespaceConstant.CODEPOINT_COLLATION_URI;
            warningHandler = (message, code, locator) => config.getLogger().warning(message);
        }

        public Configuration getConfiguration() => config;

        public PackageData getPackageData() => packageData;

        /// <summary>Make the code compiled in this context part of the given package (whose keys, decimal formats, ... it uses).</summary>
        public void setPackageData(PackageData packageData)
        {
            this.packageData = packageData;
            ownPackageData = false;
        }

        /// <summary>Whether the expressions may use schema types: a property of the package.</summary>
        public void setSchemaAware(bool aware)
        {
            packageData.setSchemaAware(aware);
        }

        public string getStaticBaseURI() => baseURI;

        public void setBaseURI(string baseURI)
        {
            this.baseURI = baseURI;
        }

        public string getDefaultCollationName() => defaultCollationName;

        public void setDefaultCollationName(string collationName)
        {
            defaultCollationName = collationName;
        }

        public NamespaceUri getDefaultFunctionNamespace() => defaultFunctionNamespace;

        public void setDefaultFunctionNamespace(NamespaceUri uri)
        {
            defaultFunctionNamespace = uri;
        }

        public NamespaceUri getDefaultElementNamespace() => defaultElementNamespace;

        public void setDefaultElementNamespace(NamespaceUri uri)
        {
            defaultElementNamespace = uri;
        }

        public int getXPathVersion() => xpathLanguageLevel;

        /// <summary>Sets the XPath language level, e.g. 31 or 40: that of the context's own package data too (which decides, e.g., the coercion rules of dynamic calls).</summary>
        public void setXPathLanguageLevel(int level)
        {
            xpathLanguageLevel = level;
            if (ownPackageData)
            {
                packageData.setHostLanguage(packageData.getHostLanguage(), level);
            }
        }

        public bool isInBackwardsCompatibleMode() => backwardsCompatible;

        public void setBackwardsCompatibilityMode(bool option)
        {
            backwardsCompatible = option;
        }

        public Location getContainingLocation() => containingLocation;

        public void setContainingLocation(Location location)
        {
            containingLocation = location;
        }

        public void setWarningHandler(WarningHandler handler)
        {
            warningHandler = handler;
        }

        public void issueWarning(string message, string errorCode, Location locator)
        {
            warningHandler(message, errorCode, locator);
        }

        public abstract NamespaceResolver getNamespaceResolver();

        /// <summary>The library set by setFunctionLibrary, or else the standard functions of the language level (fn:, xs: constructors, ...).</summary>
        public virtual FunctionLibrary getFunctionLibrary() => functionLibrary ?? config.makeStandardFunctionLibrary(xpathLanguageLevel);

        /// <summary>A reference to a variable declared outside the expression; this context declares none (XPST0008).</summary>
        public virtual Expression bindVariable(om.StructuredQName qName) =>
            throw new trans.XPathException("Variable $" + qName.getDisplayName() + " has not been declared", "XPST0008").asStaticError();

        public void setFunctionLibrary(FunctionLibrary library)
        {
            functionLibrary = library;
        }
    }
}
