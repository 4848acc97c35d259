namespace Saxon.Hej.trans.rules
{
    using Saxon.Hej.@event;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;

    /// <summary>The built-in rules of a mode with warning-on-no-match="yes": those of another rule set, each use reported as a warning.</summary>
    public class RuleSetWithWarnings : BuiltInRuleSet
    {
        private readonly BuiltInRuleSet baseRuleSet;

        public RuleSetWithWarnings(BuiltInRuleSet baseRuleSet)
        {
            this.baseRuleSet = baseRuleSet;
        }

        public override void process(Item item, ParameterSet parameters, ParameterSet tunnelParams,
            Outputter output, XPathContext context, Location locationId)
        {
            outputWarning(item, context);
            baseRuleSet.process(item, parameters, tunnelParams, output, context, locationId);
        }

        /// <summary>Report that no template rule matches the item, so the built-in rules apply.</summary>
        public void outputWarning(Item item, XPathContext context)
        {
            context.getErrorReporter()?.report(new XmlProcessingIncident(describeNoMatch(item, context)
                + "; the built-in rules (" + baseRuleSet.getName() + ") apply", "XTDE0555").asWarning());
        }

        public override BuiltInRules[] getActionForParentNodes(int nodeKind) => baseRuleSet.getActionForParentNodes(nodeKind);

        public override string getName() => baseRuleSet.getName();
    }
}
