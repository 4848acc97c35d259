namespace Saxon.Hej.s9api
{
    using Saxon.Ejavax.xml.transform;
    using Saxon.Hej.lib;

    /// <summary>
    /// Loads schemas into a processor (once), and makes validators for the loaded schema. Schema
    /// processing is licensed: only the editions that have it supply a schema manager.
    /// </summary>
    public abstract class SchemaManager
    {
        /// <summary>Set once a schema has been loaded or imported.</summary>
        protected bool hasLoadedSchema;

        /// <summary>Set the XSD version, "1.0" or "1.1".</summary>
        public abstract void setXsdVersion(string version);

        public abstract string getXsdVersion();

        public abstract void setErrorReporter(ErrorReporter reporter);

        public abstract ErrorReporter getErrorReporter();

        public abstract void setSchemaURIResolver(SchemaURIResolver resolver);

        public abstract SchemaURIResolver getSchemaURIResolver();

        /// <summary>Compile the schema documents and load the result.</summary>
        public abstract XsdSchema load(params Source[] sources);

        /// <summary>Load schema components exported in SCM form.</summary>
        public abstract void importComponents(Source source);

        /// <summary>Forget the loaded schema.</summary>
        public abstract void clear();

        public abstract XsdSchema getXsdSchema();

        /// <summary>Write the loaded schema components in SCM form.</summary>
        public abstract void exportComponents(Destination destination);

        public abstract SchemaValidator newSchemaValidator();
    }
}
