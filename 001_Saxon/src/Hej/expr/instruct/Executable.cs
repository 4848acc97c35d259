namespace Saxon.Hej.expr.instruct
{
    using System.Collections.Generic;
    using Saxon.Ejava.util;
    using Saxon.Hej.functions;
    using Saxon.Hej.om;

    /// <summary>
    /// A compiled stylesheet, query or schema-processing program, ready to be run any number of
    /// times: its global parameters, function library, default serialization properties, and
    /// whether it is schema-aware.
    /// </summary>
    public class Executable
    {
        private readonly Configuration config;
        private readonly Dictionary<StructuredQName, GlobalParam> globalParams = new Dictionary<StructuredQName, GlobalParam>();
        private serialize.SerializationProperties primarySerializationProperties = new serialize.SerializationProperties();
        private FunctionLibraryList functionLibrary;
        private bool schemaAware;
        private Saxon.Api.HostLanguage hostLanguage = Saxon.Api.HostLanguage.XSLT;
        private PackageData topLevelPackage;

        public Executable(Configuration config)
        {
            this.config = config;
        }

        public Configuration getConfiguration() => config;

        /// <summary>The package whose code this executable runs (for a stylesheet, the top-level stylesheet package).</summary>
        public virtual PackageData getTopLevelPackage() => topLevelPackage;

        public void setTopLevelPackage(PackageData package)
        {
            topLevelPackage = package;
        }

        public Saxon.Api.HostLanguage getHostLanguage() => hostLanguage;

        public void setHostLanguage(Saxon.Api.HostLanguage language)
        {
            hostLanguage = language;
        }

        private bool secondaryResult;

        /// <summary>True if the program may write secondary result documents (xsl:result-document).</summary>
        public bool createsSecondaryResult() => secondaryResult;

        public void setCreatesSecondaryResult(bool creates)
        {
            secondaryResult = creates;
        }

        public bool isSchemaAware() => schemaAware;

        public void setSchemaAware(bool aware)
        {
            schemaAware = aware;
        }

        /// <summary>The serialization properties of the principal output (the unnamed xsl:output).</summary>
        public serialize.SerializationProperties getPrimarySerializationProperties() => primarySerializationProperties;

        public void setPrimarySerializationProperties(Properties properties)
        {
            primarySerializationProperties = new serialize.SerializationProperties(properties);
        }

        /// <summary>Set the serialization properties of the principal output, with the character maps they may name.</summary>
        public void setPrimarySerializationProperties(serialize.SerializationProperties properties)
        {
            primarySerializationProperties = properties;
        }

        public FunctionLibraryList getFunctionLibrary() => functionLibrary;

        public void setFunctionLibrary(FunctionLibraryList library)
        {
            functionLibrary = library;
        }

        /// <summary>Register a global parameter (xsl:param, or an external variable of a query).</summary>
        public void registerGlobalParameter(GlobalParam param)
        {
            globalParams[param.getVariableQName()] = param;
        }

        public IDictionary<StructuredQName, GlobalParam> getGlobalParameters() => globalParams;

        private GlobalContextRequirement globalContextRequirement;
        private readonly Dictionary<NamespaceUri, List<query.QueryModule>> queryLibraryModules = new Dictionary<NamespaceUri, List<query.QueryModule>>();

        /// <summary>What is required of the global context item, or null if nothing is.</summary>
        public GlobalContextRequirement getGlobalContextRequirement() => globalContextRequirement;

        public void setGlobalContextRequirement(GlobalContextRequirement requirement)
        {
            globalContextRequirement = requirement;
        }

        /// <summary>Register a library module of a query, under its module namespace.</summary>
        public void addQueryLibraryModule(query.QueryModule module)
        {
            if (!queryLibraryModules.TryGetValue(module.getModuleNamespace(), out List<query.QueryModule> list))
            {
                queryLibraryModules[module.getModuleNamespace()] = list = new List<query.QueryModule>();
            }
            list.Add(module);
        }

        /// <summary>The library modules registered with the given module namespace (possibly none).</summary>
        public List<query.QueryModule> getQueryLibraryModules(NamespaceUri moduleNamespace) =>
            queryLibraryModules.TryGetValue(moduleNamespace, out List<query.QueryModule> list) ? list : new List<query.QueryModule>();

        /// <summary>
        /// Once all modules of a query have been read: bind the references made before the declarations they refer
        /// to, then type-check and optimize the global variables and functions of every module.
        /// </summary>
        public void fixupQueryModules(query.QueryModule main)
        {
            List<query.QueryModule> modules = new List<query.QueryModule> { main };
            foreach (List<query.QueryModule> list in queryLibraryModules.Values)
            {
                modules.AddRange(list.FindAll(m => m != main));
            }
            modules.ForEach(m => m.bindUnboundVariables());
            main.bindUnboundFunctionCalls();
            modules.ForEach(m => m.typeCheckGlobalVariables());
            main.getGlobalFunctionLibrary().fixupGlobalFunctions();
        }

        /// <summary>Check that every required global parameter has been given a value (XTDE0050 otherwise).</summary>
        public void checkSuppliedParameters(GlobalParameterSet parameters)
        {
            foreach (GlobalParam p in globalParams.Values)
            {
                if (p.isRequiredParam() && parameters.get(p.getVariableQName()) == null)
                {
                    throw new trans.XPathException("No value supplied for required parameter $" + p.getVariableQName().getDisplayName(),
                        hostLanguage == Saxon.Api.HostLanguage.XSLT ? "XTDE0050" : "XPDY0002", p);
                }
            }
        }
    }
}
