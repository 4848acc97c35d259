namespace Saxon.Hej.expr
{
    /// <summary>Information shared by all the expressions compiled as part of one package, query or schema.</summary>
    public class PackageData
    {
        private readonly Configuration config;
        private bool schemaAware;
        private int localLicenseId = -1;

        public PackageData(Configuration config)
        {
            this.config = config;
        }

        public Configuration getConfiguration() => config;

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
    }
}
