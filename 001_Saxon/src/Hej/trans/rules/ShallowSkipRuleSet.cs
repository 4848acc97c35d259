namespace Saxon.Hej.trans.rules
{
    using Saxon.Hej.@event;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.type;

    /// <summary>
    /// The built-in rules of on-no-match="shallow-skip": templates are applied to the attributes
    /// and children of a document or element, and other items give nothing.
    /// </summary>
    public class ShallowSkipRuleSet : BuiltInRuleSet
    {
        private static readonly ShallowSkipRuleSet THE_INSTANCE = new ShallowSkipRuleSet();

        public static ShallowSkipRuleSet getInstance() => THE_INSTANCE;

        public override void process(Item item, ParameterSet parameters, ParameterSet tunnelParams,
            Outputter output, XPathContext context, Location locationId)
        {
            if (item is NodeInfo node && (node.getNodeKind() == Type.DOCUMENT || node.getNodeKind() == Type.ELEMENT))
            {
                applyToContents(node, node.getNodeKind() == Type.ELEMENT, parameters, tunnelParams, output, context, locationId);
            }
        }

        public override BuiltInRules[] getActionForParentNodes(int nodeKind) =>
            new[] { BuiltInRules.APPLY_TEMPLATES_TO_ATTRIBUTES, BuiltInRules.APPLY_TEMPLATES_TO_CHILDREN };

        public override string getName() => "shallow-skip";
    }
}
