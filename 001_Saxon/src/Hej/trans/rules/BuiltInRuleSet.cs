namespace Saxon.Hej.trans.rules
{
    using Saxon.Hej.@event;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;

    /// <summary>
    /// The built-in template rules of a mode (its on-no-match behaviour), applied to an item that
    /// no template rule of the mode matches.
    /// </summary>
    public abstract class BuiltInRuleSet
    {
        /// <summary>Process the item as the built-in rules say, in the current mode of the context.</summary>
        public abstract void process(Item item, ParameterSet parameters, ParameterSet tunnelParams,
            Outputter output, XPathContext context, Location locationId);

        /// <summary>The actions taken for a document or element node of the given kind.</summary>
        public abstract BuiltInRules[] getActionForParentNodes(int nodeKind);

        /// <summary>The value of on-no-match that selects this rule set.</summary>
        public abstract string getName();

        /// <summary>The rule set that an on-no-match value selects, or null for an unknown value.</summary>
        public static BuiltInRuleSet forName(string name) => name switch
        {
            "text-only-copy" => TextOnlyCopyRuleSet.getInstance(),
            "shallow-copy" => ShallowCopyRuleSet.getInstance(),
            "deep-copy" => DeepCopyRuleSet.getInstance(),
            "shallow-skip" => ShallowSkipRuleSet.getInstance(),
            "deep-skip" => DeepSkipRuleSet.getInstance(),
            "fail" => FailRuleSet.getInstance(),
            _ => null
        };

        /// <summary>The message for an item that no template rule of the current mode matches.</summary>
        protected internal static string describeNoMatch(Item item, XPathContext context) =>
            "No user-defined template rule matches " + (item is NodeInfo node ? "the node " + tree.util.Navigator.getPath(node) : "the item " + Err.depict(item))
            + " in mode " + (context.getCurrentMode()?.getActor().getModeName().getDisplayName() ?? "#unnamed");

        /// <summary>Apply templates in the current mode to the items, passing on the parameters.</summary>
        protected static void applyTemplates(SequenceIterator items, ParameterSet parameters, ParameterSet tunnelParams,
            Outputter output, XPathContext context, Location locationId)
        {
            XPathContextMajor c2 = context.newContext();
            c2.trackFocus(items);
            c2.setCurrentTemplateRule(null);
            Expression.dispatchTailCall(context.getCurrentMode().getActor()
                .applyTemplates(parameters, tunnelParams, null, output, c2, locationId));
        }

        /// <summary>Apply templates in the current mode to the attributes (if asked) and the children of a node.</summary>
        protected static void applyToContents(NodeInfo node, bool attributes, ParameterSet parameters, ParameterSet tunnelParams,
            Outputter output, XPathContext context, Location locationId)
        {
            if (attributes)
            {
                applyTemplates(node.iterateAttributeAxis(null), parameters, tunnelParams, output, context, locationId);
            }
            applyTemplates(node.iterateChildAxis(null), parameters, tunnelParams, output, context, locationId);
        }
    }
}
