namespace Saxon.Hej.expr
{
    /// <summary>Information shared by all the expressions compiled as part of one package, query or schema.</summary>
    public class PackageData
    {
        private readonly Configuration config;
        private bool schemaAware;
        private int localLicenseId = -1;
        private Saxon.Api.HostLanguage hostLanguage = Saxon.Api.HostLanguage.XSLT;
        private int hostLanguageVersion = 30;
        private accum.AccumulatorRegistry accumulatorRegistry;
        /// <summary>The keys (xsl:key) of the package.</summary>
        protected trans.KeyManager keyManager;
        private trans.TypeAliasManager typeAliasManager;
        private readonly System.Collections.Generic.List<instruct.GlobalVariable> globalVariables = new System.Collections.Generic.List<instruct.GlobalVariable>();

        public PackageData(Configuration config)
        {
            this.config = config;
            keyManager = new trans.KeyManager(config, this);
        }

        public Configuration getConfiguration() => config;

        private readonly System.Collections.Generic.Dictionary<string, type.Schema> importedSchemas = new System.Collections.Generic.Dictionary<string, type.Schema>();

        /// <summary>The schema imported for a schema role ("" for the default role).</summary>
        public void setImportedSchema(string role, type.Schema schema)
        {
            importedSchemas[role] = schema;
        }

        /// <summary>The schema imported for the default role; the configuration's empty schema if none is.</summary>
        public type.Schema getImportedSchema() => importedSchemas.TryGetValue("", out type.Schema s) ? s : config.emptySchema();

        /// <summary>The schemas the package imports, by role ("" for the schema of the package itself).</summary>
        public System.Collections.Generic.IDictionary<string, type.Schema> getImportedSchemata() => importedSchemas;

        /// <summary>Whether the package may be moved after compilation, so that its static base URI is not known until run time; packages made here are not.</summary>
        public bool isRelocatable() => false;

        /// <summary>True if the package may import a schema and use schema types.</summary>
        public bool isSchemaAware() => schemaAware;

        public void setSchemaAware(bool schemaAware)
        {
            this.schemaAware = schemaAware;
        }

        /// <summary>The identifier of the licence embedded in the package, or -1 if it has none.</summary>
        public int getLocalLicenseId() => localLicenseId;

        public void setLocalLicenseId(int id)
        {
            localLicenseId = id;
        }

        /// <summary>The language of the package and its version times ten (e.g. 30 for 3.0, 40 for 4.0).</summary>
        public void setHostLanguage(Saxon.Api.HostLanguage language, int version)
        {
            hostLanguage = language;
            hostLanguageVersion = version;
        }

        public Saxon.Api.HostLanguage getHostLanguage() => hostLanguage;

        public int getHostLanguageVersion() => hostLanguageVersion;

        /// <summary>The accumulators declared in the package.</summary>
        public accum.AccumulatorRegistry getAccumulatorRegistry() => accumulatorRegistry ??= config.makeAccumulatorRegistry();

        /// <summary>The keys declared in the package.</summary>
        public trans.KeyManager getKeyManager() => keyManager;

        /// <summary>The schema imported in the given role ("" for the default one), or null if none is.</summary>
        public type.Schema getImportedSchema(string role) => importedSchemas.TryGetValue(role, out type.Schema s) ? s : null;

        /// <summary>The global variables (and parameters) of the package, in order of declaration.</summary>
        public System.Collections.Generic.List<instruct.GlobalVariable> getGlobalVariableList() => globalVariables;

        public virtual void addGlobalVariable(instruct.GlobalVariable variable)
        {
            globalVariables.Add(variable);
        }

        /// <summary>The item-type aliases declared in the package.</summary>
        public trans.TypeAliasManager obtainTypeAliasManager() => typeAliasManager ??= new trans.TypeAliasManager();

        protected readonly trans.DecimalFormatManager decimalFormatManager = new trans.DecimalFormatManager();

        /// <summary>The decimal formats of the package (xsl:decimal-format) or query (declare decimal-format).</summary>
        public trans.DecimalFormatManager getDecimalFormatManager() => decimalFormatManager;

    }
}
