namespace Saxon.Hej.serialize
{
    using Saxon.Ejava.util;
    using Saxon.Hej.@event;

    /// <summary>A set of serialization parameters: output properties plus the character maps they may name.</summary>
    public class SerializationProperties
    {
        private readonly Properties properties;
        private CharacterMapIndex charMapIndex;

        public SerializationProperties() : this(new Properties())
        {
        }

        public SerializationProperties(Properties props) : this(props, null)
        {
        }

        public SerializationProperties(Properties props, CharacterMapIndex charMapIndex)
        {
            properties = props;
            this.charMapIndex = charMapIndex;
        }

        public void setProperty(string name, string value)
        {
            properties.setProperty(name, value);
        }

        public string getProperty(string name) => properties.getProperty(name);

        public Properties getProperties() => properties;

        public CharacterMapIndex getCharacterMapIndex() => charMapIndex;

        /// <summary>True if the result is built into a document before serialization: as build-tree says, else unless the method is json or adaptive.</summary>
        public bool isBuildTree() => getProperty("build-tree") is string b ? b == "yes" : getProperty("method") is not ("json" or "adaptive");

        /// <summary>A receiver normalizing a sequence (with the item-separator, if there is one) before sending it to next.</summary>
        public SequenceNormalizer makeSequenceNormalizer(Receiver next) =>
            getProperty("item-separator") is string separator ? new SequenceNormalizer(next, separator) : new SequenceNormalizerWithSpaceSeparator(next);
    }
}
