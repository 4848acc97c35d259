namespace Saxon.Hej.om
{
    using Saxon.Hej.s9api;
    using Saxon.Hej.type;

    /// <summary>An immutable description of one attribute: name, type annotation, value, location and properties.</summary>
    public class AttributeInfo
    {
        private readonly NodeName nodeName;
        private readonly SimpleType type;
        private readonly string value;
        private readonly Location location;
        private readonly int properties;

        /// <summary>
        /// Arguments are stored as given, without checks, so null values reach the getters
        /// unchanged.
        /// </summary>
        public AttributeInfo(NodeName nodeName, SimpleType type, string value, Location location, int properties)
        {
            this.nodeName = nodeName;
            this.type = type;
            this.value = value;
            this.location = location;
            this.properties = properties;
        }

        public NodeName getNodeName() => nodeName;

        public SimpleType getType() => type;

        public string getValue() => value;

        public Location getLocation() => location;

        /// <summary>
        /// The properties bits are held and returned as given; this class reads none of them.
        /// </summary>
        public int getProperties() => properties;
    }
}
