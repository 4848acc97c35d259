namespace Saxon.Hej.trans.rules
{
    using Saxon.Hej.@event;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// The default built-in rules (on-no-match="text-only-copy"): templates are applied to the
    /// children of documents and elements, text nodes, attributes and atomic values are copied as
    /// text, and other items give nothing.
    /// </summary>
    public class TextOnlyCopyRuleSet : BuiltInRuleSet
    {
        private static readonly TextOnlyCopyRuleSet THE_INSTANCE = new TextOnlyCopyRuleSet();

        public static TextOnlyCopyRuleSet getInstance() => THE_INSTANCE;

        public override void process(Item item, ParameterSet parameters, ParameterSet tunnelParams,
            Outputter output, XPathContext context, Location locationId)
        {
            if (item is NodeInfo node)
            {
                switch (node.getNodeKind())
                {
                    case Type.DOCUMENT:
                    case Type.ELEMENT:
                        // Attributes of an element are not processed, so attribute values appear
                        // only when attributes are themselves selected.
                        applyToContents(node, false, parameters, tunnelParams, output, context, locationId);
                        return;
                    case Type.TEXT:
                    case Type.ATTRIBUTE:
                        // Text and attribute nodes give their string value as plain text.
                        output.characters(item.getUnicodeStringValue(), locationId, ReceiverOption.NONE);
                        return;
                    // Comments, processing instructions and namespace nodes give nothing.
                    default:
                        return;
                }
            }
            // Reached only for items that are not nodes; those that are not atomic values give
            // nothing.
            if (item is AtomicValue)
            {
                output.characters(item.getUnicodeStringValue(), locationId, ReceiverOption.NONE);
            }
        }

        /// <summary>
        /// Every node kind passes processing to its children.
        /// </summary>
        public override BuiltInRules[] getActionForParentNodes(int nodeKind) => new[] { BuiltInRules.APPLY_TEMPLATES_TO_CHILDREN };

        public override string getName() => "text-only-copy";
    }
}
