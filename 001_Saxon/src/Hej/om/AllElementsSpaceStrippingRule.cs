namespace Saxon.Hej.om
{
    using Saxon.Hej.@event;
    using Saxon.Hej.type;

    /// <summary>The rule that strips whitespace-only text in every element (unless xml:space="preserve" applies).</summary>
    public class AllElementsSpaceStrippingRule : SpaceStrippingRule
    {
        public static readonly AllElementsSpaceStrippingRule INSTANCE = new AllElementsSpaceStrippingRule();

        private AllElementsSpaceStrippingRule()
        {
        }

        public int isSpacePreserving(NodeName nodeName, SchemaType schemaType) => Stripper.ALWAYS_STRIP;

        public ProxyReceiver makeStripper(Receiver next) => new Stripper(this, next);
    }
}
