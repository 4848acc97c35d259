namespace Saxon.Hej.trans.rules
{
    using Saxon.Hej.@event;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;

    /// <summary>The built-in rules of on-no-match="deep-copy": every item is copied, with all its contents.</summary>
    public class DeepCopyRuleSet : BuiltInRuleSet
    {
        /// <summary>
        /// The class holds no state, so one shared instance serves every mode that uses these
        /// rules.
        /// </summary>
        private static readonly DeepCopyRuleSet THE_INSTANCE = new DeepCopyRuleSet();

        public static DeepCopyRuleSet getInstance() => THE_INSTANCE;

        public override void process(Item item, ParameterSet parameters, ParameterSet tunnelParams,
            Outputter output, XPathContext context, Location locationId)
        {
            // The item goes to the output whole, carrying all its namespaces.
            output.append(item, locationId, ReceiverOption.ALL_NAMESPACES);
        }

        /// <summary>
        /// The action is the same whatever the node kind.
        /// </summary>
        public override BuiltInRules[] getActionForParentNodes(int nodeKind) => new[] { BuiltInRules.DEEP_COPY };

        public override string getName() => "deep-copy";
    }
}
