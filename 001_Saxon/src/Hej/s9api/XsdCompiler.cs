namespace Saxon.Hej.s9api
{
    using Saxon.Ejavax.xml.transform;
    using Saxon.Hej.lib;
    using Saxon.Hej.type;
    using File = Saxon.Ejava.io.File;

    /// <summary>
    /// Compiles schemas, or loads precompiled ones. Schema processing is licensed: only the editions
    /// that have it supply a schema compiler.
    /// </summary>
    public abstract class XsdCompiler
    {
        internal abstract Processor getProcessor();

        /// <summary>Set the XSD version, "1.0" or "1.1".</summary>
        public abstract void setXsdVersion(string version);

        public abstract string getXsdVersion();

        public abstract void setErrorReporter(ErrorReporter reporter);

        public abstract ErrorReporter getErrorReporter();

        public abstract void setSchemaURIResolver(SchemaURIResolver resolver);

        public abstract SchemaURIResolver getSchemaURIResolver();

        internal abstract XsdSchema compile(params Source[] sources);

        internal abstract XsdSchema compile(params File[] files);

        internal abstract XsdSchema combine(params XsdSchema[] schemas);

        internal abstract XsdSchema emptySchema();

        /// <summary>Load schema components exported in SCM form.</summary>
        internal abstract XsdSchema importComponents(Source source);

        internal abstract XsdSchema wrapInternalSchema(Schema internalSchema);
    }
}
