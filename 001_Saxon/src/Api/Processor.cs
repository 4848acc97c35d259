namespace Saxon.Api
{
    using Saxon.Hej;
    using Saxon.Hej.lib;

    /// <summary>
    /// The root of the API: it holds the Configuration shared by everything made from it.
    /// </summary>
    public class Processor
    {
        private readonly Configuration config;
        private readonly Saxon.Hej.s9api.Processor jProcessor;

        /// <summary>A processor of the open, unlicensed edition.</summary>
        public Processor() : this(false)
        {
        }

        /// <summary>
        /// A processor of the licensed edition (true) or of the open edition (false). The licensed edition runs
        /// every job of the open one; each licensed feature is refused with a licence error unless a licence
        /// grants it.
        /// </summary>
        public Processor(bool licensedEdition)
        {
            config = licensedEdition
                ? new Saxon.Eej.config.EnterpriseConfiguration()
                : new Configuration();
            jProcessor = new Saxon.Hej.s9api.Processor(config);
        }

        /// <summary>The engine processor underneath this one, sharing its Configuration.</summary>
        public Saxon.Hej.s9api.Processor JProcessor => jProcessor;

        /// <summary>A new compiler of XSLT stylesheets.</summary>
        public XsltCompiler NewXsltCompiler() => new XsltCompiler(this);

        /// <summary>A serializer writing to the given writer.</summary>
        public Serializer NewSerializer(System.IO.TextWriter writer)
        {
            Serializer s = new Serializer(jProcessor.newSerializer());
            s.SetOutputWriter(writer);
            return s;
        }

        /// <summary>A serializer writing to the given stream.</summary>
        public Serializer NewSerializer(System.IO.Stream stream)
        {
            Serializer s = new Serializer(jProcessor.newSerializer());
            s.SetOutputStream(stream);
            return s;
        }

        /// <summary>The engine Configuration underneath this processor.</summary>
        public Configuration Implementation => config;

        /// <summary>Set a configuration feature; throws if the value is of the wrong kind for it.</summary>
        public void SetConfigurationProperty(Feature feature, object value)
        {
            config.setFeature(FeatureIndex.getData(feature.Code), value);
        }

        public object GetConfigurationProperty(Feature feature) => config.getFeature(FeatureIndex.getData(feature.Code));
    }
}
