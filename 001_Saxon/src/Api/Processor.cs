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

        /// <summary>A processor of the open, unlicensed edition.</summary>
        public Processor()
        {
            config = new Configuration();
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
