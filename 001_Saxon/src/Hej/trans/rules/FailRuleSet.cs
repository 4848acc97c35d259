namespace Saxon.Hej.trans.rules
{
    using Saxon.Hej.@event;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;

    /// <summary>The built-in rules of on-no-match="fail": any item no template rule matches is a dynamic error (XTDE0555).</summary>
    public class FailRuleSet : BuiltInRuleSet
    {
        private static readonly FailRuleSet THE_INSTANCE = new FailRuleSet();

        public static FailRuleSet getInstance() => THE_INSTANCE;

        public override void process(Item item, ParameterSet parameters, ParameterSet tunnelParams,
            Outputter output, XPathContext context, Location locationId)
        {
            // Never writes output. The message is built from the unmatched item and the context.
            throw new XPathException(describeNoMatch(item, context), "XTDE0555", locationId);
        }

        /// <summary>
        /// Every node kind fails the same way.
        /// </summary>
        public override BuiltInRules[] getActionForParentNodes(int nodeKind) => new[] { BuiltInRules.FAIL };

        public override string getName() => "fail";
    }
}
