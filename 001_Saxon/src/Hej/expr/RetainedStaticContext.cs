namespace Saxon.Hej.expr
{
    using System.Collections.Generic;
    using Saxon.Hej.om;

    /// <summary>
    /// The parts of the static context that an expression keeps after compilation, because evaluation may
    /// depend on them: base URI, default collation, namespaces, and the package the expression belongs to.
    /// </summary>
    public class RetainedStaticContext : NamespaceResolver
    {
        private readonly Configuration config;
        private readonly PackageData packageData;
        private readonly string staticBaseUri;
        private readonly string defaultCollationName;
        private readonly NamespaceResolver namespaces;
        private readonly NamespaceUri defaultFunctionNamespace;
        private readonly NamespaceUri defaultElementNamespace;
        private readonly bool backwardsCompatibility;

        public RetainedStaticContext(StaticContext sc)
        {
            config = sc.getConfiguration();
            packageData = sc.getPackageData();
            staticBaseUri = sc.getStaticBaseURI();
            defaultCollationName = sc.getDefaultCollationName();
            namespaces = NamespaceMap.fromNamespaceResolver(sc.getNamespaceResolver());
            defaultFunctionNamespace = sc.getDefaultFunctionNamespace();
            defaultElementNamespace = sc.getDefaultElementNamespace();
            backwardsCompatibility = sc.isInBackwardsCompatibleMode();
        }

        public Configuration getConfiguration() => config;

        /// <summary>A new XPath static context with the base URI, namespaces and defaults retained here.</summary>
        public sxpath.IndependentContext reinstate()
        {
            sxpath.IndependentContext ic = new sxpath.IndependentContext(config);
            ic.setBaseURI(staticBaseUri);
            ic.setNamespaceResolver(namespaces);
            ic.setDefaultCollationName(defaultCollationName);
            ic.setDefaultFunctionNamespace(defaultFunctionNamespace);
            ic.setDefaultElementNamespace(defaultElementNamespace);
            ic.setBackwardsCompatibilityMode(backwardsCompatibility);
            return ic;
        }

        public PackageData getPackageData() => packageData;

        /// <summary>The schema imported (for the default role) by the package the expression belongs to, or null.</summary>
        public type.Schema getImportedSchema() => packageData?.getImportedSchema();

        /// <summary>The static base URI as written, or null if unknown.</summary>
        public string getStaticBaseUriString() => staticBaseUri;

        public string getDefaultCollationName() => defaultCollationName;

        public NamespaceUri getDefaultFunctionNamespace() => defaultFunctionNamespace;

        public NamespaceUri getDefaultElementNamespace() => defaultElementNamespace;

        /// <summary>True if the expression was compiled in XPath 1.0 compatibility mode.</summary>
        public bool isBackwardsCompatibility() => backwardsCompatibility;

        public NamespaceUri getURIForPrefix(string prefix, bool useDefault) => namespaces.getURIForPrefix(prefix, useDefault);

        public IEnumerator<string> iteratePrefixes() => namespaces.iteratePrefixes();
    }
}
