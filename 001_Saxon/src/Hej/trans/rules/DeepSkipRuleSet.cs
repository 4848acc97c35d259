namespace Saxon.Hej.trans.rules
{
    using Saxon.Hej.@event;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.type;

    /// <summary>
    /// The built-in rules of on-no-match="deep-skip": templates are applied to the children of a
    /// document node; every other item gives nothing.
    /// </summary>
    public class DeepSkipRuleSet : BuiltInRuleSet
    {
        private static readonly DeepSkipRuleSet THE_INSTANCE = new DeepSkipRuleSet();

        public static DeepSkipRuleSet getInstance() => THE_INSTANCE;

        public override void process(Item item, ParameterSet parameters, ParameterSet tunnelParams,
            Outputter output, XPathContext context, Location locationId)
        {
            // Elements, other nodes and atomic values produce nothing, and their descendants are
            // not visited.
            if (item is NodeInfo node && node.getNodeKind() == Type.DOCUMENT)
            {
                // False: only children are processed, and a document has no attributes.
                applyToContents(node, false, parameters, tunnelParams, output, context, locationId);
            }
        }

        /// <summary>
        /// A document passes processing to its children; every other kind is skipped with all it
        /// contains.
        /// </summary>
        public override BuiltInRules[] getActionForParentNodes(int nodeKind) =>
            new[] { nodeKind == Type.DOCUMENT ? BuiltInRules.APPLY_TEMPLATES_TO_CHILDREN : BuiltInRules.DEEP_SKIP };

        public override string getName() => "deep-skip";
    }
}
