namespace Saxon.Hej.om
{
    using Saxon.Hej.@event;
    using Saxon.Hej.type;

    /// <summary>Decides which elements have their whitespace-only text nodes removed when a document is built.</summary>
    public interface SpaceStrippingRule
    {
        /// <summary>Stripper.ALWAYS_STRIP or Stripper.ALWAYS_PRESERVE for an element of this name and type.</summary>
        int isSpacePreserving(NodeName nodeName, SchemaType schemaType);

        /// <summary>A filter applying this rule to the events passed on to <paramref name="next"/>.</summary>
        ProxyReceiver makeStripper(Receiver next);
    }
}
