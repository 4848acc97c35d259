namespace Saxon.Hej.serialize
{
    using Saxon.Hej.@event;
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.str;
    using Saxon.Hej.type;

    /// <summary>
    /// A filter that applies a character map to text and attribute values. Replacements are
    /// enclosed in zero characters so that the emitter writes them without escaping.
    /// </summary>
    public class CharacterMapExpander : ProxyReceiver
    {
        private CharacterMap charMap;

        public CharacterMapExpander(Receiver next) : base(next)
        {
        }

        /// <summary>
        /// This must be called before the first event, because startElement and characters use the
        /// map without a null check.
        /// </summary>
        public void setCharacterMap(CharacterMap map)
        {
            charMap = map;
        }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties)
        {
            AttributeMap mapped = attributes.apply(att =>
            {
                // Attributes already marked to be written unescaped are passed on as they are.
                if (ReceiverOption.contains(att.getProperties(), ReceiverOption.DISABLE_ESCAPING))
                {
                    return att;
                }
                UnicodeString value = StringView.of(att.getValue());
                // Passing true asks for each replacement to be enclosed in zero characters. The
                // emitter's writeEscape takes these as the bounds of text to write without
                // escaping.
                UnicodeString result = charMap.map(value, true);
                // When the map returns the same instance, nothing was replaced and the original
                // attribute is kept.
                return ReferenceEquals(result, value) ? att
                    : new AttributeInfo(att.getNodeName(), att.getType(), result.ToString(), att.getLocation(), att.getProperties());
            });
            nextReceiver.startElement(elemName, type, mapped, namespaces, location, properties);
        }

        public override void characters(UnicodeString chars, Location locationId, int properties)
        {
            if (ReceiverOption.contains(properties, ReceiverOption.DISABLE_ESCAPING))
            {
                nextReceiver.characters(chars, locationId, properties);
            }
            else
            {
                nextReceiver.characters(charMap.map(chars, true), locationId, properties);
            }
        }
    }
}
