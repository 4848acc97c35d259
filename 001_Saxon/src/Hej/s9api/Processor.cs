namespace Saxon.Hej.s9api
{
    using Saxon.Hej.lib;

    /// <summary>
    /// The engine side of the API: a Configuration and the factories of compilers, builders and
    /// serializers that work with it.
    /// </summary>
    public class Processor
    {
        private readonly Configuration config;

        public Processor(Configuration config)
        {
            this.config = config;
        }

        public Configuration getUnderlyingConfiguration() => config;

        public T getConfigurationProperty<T>(Feature<T> feature) => config.getConfigurationProperty(feature);

        /// <summary>A new compiler of XSLT stylesheets.</summary>
        public XsltCompiler newXsltCompiler() => new XsltCompiler(this);

        /// <summary>A new serializer with no destination set yet.</summary>
        public Serializer newSerializer() => new Serializer(this);

        /// <summary>A new schema compiler, which the configuration makes; schema processing needs a licensed edition.</summary>
        public XsdCompiler newXsdCompiler() => config.makeXsdCompiler(this);
    }
}
