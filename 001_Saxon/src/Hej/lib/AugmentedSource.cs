namespace Saxon.Hej.lib
{
    using Saxon.Ejavax.xml.transform;
    using Saxon.Hej.om;

    /// <summary>A Source together with requirements on what it must contain, such as the target namespace of a schema document.</summary>
    public class AugmentedSource : Source
    {
        private readonly Source source;
        private NamespaceUri requiredTargetNamespace;

        private AugmentedSource(Source source)
        {
            this.source = source;
        }

        /// <summary>The source itself if it is already an AugmentedSource, else a new one wrapping it.</summary>
        public static AugmentedSource makeAugmentedSource(Source source) => source as AugmentedSource ?? new AugmentedSource(source);

        public Source getContainedSource() => source;

        /// <summary>The target namespace a schema document read from this source must have; null if any will do.</summary>
        public NamespaceUri getRequiredTargetNamespace() => requiredTargetNamespace;

        public void setRequiredTargetNamespace(NamespaceUri uri)
        {
            requiredTargetNamespace = uri;
        }

        public string getSystemId() => source.getSystemId();

        public void setSystemId(string uri)
        {
            source.setSystemId(uri);
        }
    }
}
