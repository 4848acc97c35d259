namespace Saxon.Hej.om
{
    using Saxon.Hej.@event;
    using Saxon.Hej.type;

    /// <summary>The rule that keeps all whitespace.</summary>
    public class NoElementsSpaceStrippingRule : SpaceStrippingRule
    {
        public static readonly NoElementsSpaceStrippingRule INSTANCE = new NoElementsSpaceStrippingRule();

        private NoElementsSpaceStrippingRule()
        {
        }

        public int isSpacePreserving(NodeName nodeName, SchemaType schemaType) => Stripper.ALWAYS_PRESERVE;

        /// <summary>A filter that passes everything on unchanged.</summary>
        public ProxyReceiver makeStripper(Receiver next) => new ProxyReceiver(next);
    }
}
