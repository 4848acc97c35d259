namespace Saxon.Eej.ee.stream.watch
{
    using Saxon.Eej.ee.stream.feed;
    using Saxon.Eej.ee.stream.om;
    using Saxon.Hej.expr;
    using Saxon.Hej.trans.rules;

    /// <summary>
    /// <p>A action that invokes the xsl:apply-imports instruction.</p>
    /// </summary>

    public class ApplyImportsAction: ApplyTemplatesAction
    {

        /// <summary>
        /// Create a process that applies imports to a given item.
        /// </summary>
        /// <param name="expression">the apply-imports expression</param>
        /// <param name="result">destination for the results</param>
        /// <param name="context">the dynamic context</param>
		public ApplyImportsAction(Expression expression, ItemFeed result, XPathContext context)
           : base(expression, result, context)
        {
        }

        /// <summary>
        /// For apply-imports, return the next rule in the rule chain after the template rule that
        /// is currently being processed. Note that this is NOT necessarily a rule with lower import
        /// precedence, because of the complex rules defining how templates can be merged from
        /// different modules.
        /// </summary>
        /// <param name="node">the item to be matched</param>
        /// <returns>the next best match choice after the current rule has been tried</returns>

        protected internal override Rule getRule(FleetingNode node)
        {
            // This assumes a current template rule is set in the local context, which is the case
            // while its body is being run.
            Rule currentRule = getLocalContext().getCurrentTemplateRule();
            int currentImportPrecedence = currentRule.getMinImportPrecedence();
            // Lowering the precedence by one excludes the current rule and anything ranked with
            // it, so the search can only find rules after it in the chain.
            int currentPrecedence = currentRule.getPrecedence() - 1;
            return ((Saxon.Hej.trans.Mode)getMode().getActor()).getRule(node, currentImportPrecedence, currentPrecedence, getContext());
        }
	}
}
