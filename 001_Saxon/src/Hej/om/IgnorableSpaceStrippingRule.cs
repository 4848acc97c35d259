namespace Saxon.Hej.om
{
    using Saxon.Hej.@event;
    using Saxon.Hej.type;

    /// <summary>
    /// The rule that strips ignorable whitespace: whitespace-only text in elements whose type allows
    /// element children but no character content.
    /// </summary>
    public class IgnorableSpaceStrippingRule : SpaceStrippingRule
    {
        public static readonly IgnorableSpaceStrippingRule INSTANCE = new IgnorableSpaceStrippingRule();

        private IgnorableSpaceStrippingRule()
        {
        }

        public int isSpacePreserving(NodeName nodeName, SchemaType schemaType) =>
            schemaType is ComplexType ct && ct.isComplexContent() && !ct.isMixedContent() ? Stripper.ALWAYS_STRIP : Stripper.ALWAYS_PRESERVE;

        public ProxyReceiver makeStripper(Receiver next) => new Stripper(this, next);
    }
}
