using Saxon.Hej.expr;
using Saxon.Hej.trans;
using Saxon.Hej.trans.rules;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.om;

namespace Saxon.Eej.ee.stream.watch
{
    /// <summary>
    /// Executes <code>xsl:next-match</code> in push mode. Subclasses <code>ApplyTemplatesAction</code>, but we select the matching
    /// template rule differently; use the next match rule.
    /// </summary>
    public class NextMatchAction : ApplyTemplatesAction
    {
        /// <summary>Create an action for a given expression (either an XSLApplyTemplates instruction or an ApplyImports
        /// expression are allowed)</summary>
        /// <param name="expression">the expression being executed</param>
        /// <param name="result">the feed for writing output</param>
        /// <param name="context">the XPath dynamic evaluation context</param>
        public NextMatchAction(Expression expression, ItemFeed result, XPathContext context)
          : base(expression, result, context)
        {
        }

        /**
         * Get the template rule to apply to a given node
         *
         * @param node the node in question
         * @return the template rule for the node
         * @throws XPathException if a dynamic error occurs while searching for the rule
         */
        //@Override
        protected internal override /*@Nullable*/ Rule getRule(FleetingNode node)
        {
            // Selects the rule that follows the current template rule in the mode's order, not the
            // best rule overall.
            return ((Mode)getMode().getActor()).getNextMatchRule(node, getLocalContext().getCurrentTemplateRule(), getContext());
        }


    }
}
