namespace Saxon.Hej.trans
{
    using System;
    using System.Collections.Generic;
    using Saxon.Hej.@event;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.accum;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.trace;
    using Saxon.Hej.trans.rules;

    /// <summary>
    /// A mode: a set of template rules, with the built-in rule set that applies to items no rule
    /// matches. It chooses the rule for an item and applies templates to a sequence of items.
    /// </summary>
    public abstract class Mode : Actor
    {
        /// <summary>The name standing for the unnamed mode.</summary>
        public static readonly StructuredQName UNNAMED_MODE_NAME = new StructuredQName("xsl", NamespaceUri.XSLT, "unnamed");

        protected StructuredQName modeName;
        private bool streamable;
        private BuiltInRuleSet builtInRuleSet = TextOnlyCopyRuleSet.getInstance();
        private ISet<Accumulator> accumulators;

        protected Mode(StructuredQName modeName)
        {
            this.modeName = modeName;
        }

        public StructuredQName getModeName() => modeName;

        public bool isUnnamedMode() => modeName.Equals(UNNAMED_MODE_NAME);

        public override SymbolicName getSymbolicName() => new SymbolicName(StandardNames.XSL_MODE, modeName);

        /// <summary>The component declaring the mode (a mode's component is a Component.M).</summary>
        public new Component.M getDeclaringComponent() => (Component.M)base.getDeclaringComponent();

        /// <summary>The rules applied to items that no template rule of the mode matches (on-no-match).</summary>
        public BuiltInRuleSet getBuiltInRuleSet() => builtInRuleSet;

        public void setBuiltInRuleSet(BuiltInRuleSet rules)
        {
            builtInRuleSet = rules;
        }

        private bool failOnMultipleMatch, warningOnMultipleMatch;

        /// <summary>
        /// What happens when several template rules of the best precedence and priority match: the last is
        /// used, after a warning if asked (warning-on-multiple-match), or it is an error XTDE0540 (on-multiple-match="fail").
        /// </summary>
        public void setMultipleMatchPolicy(bool fail, bool warning)
        {
            failOnMultipleMatch = fail;
            warningOnMultipleMatch = warning;
        }

        protected bool isCheckingMultipleMatches() => failOnMultipleMatch || warningOnMultipleMatch;

        /// <summary>Deal with two rules of equal rank that both match the item, as the policy says; the chosen one is used.</summary>
        protected void reportMultipleMatch(Item item, Rule chosen, Rule other, XPathContext context)
        {
            string message = "Several template rules of the same precedence and priority match "
                + (item is NodeInfo node ? "the node " + tree.util.Navigator.getPath(node) : "the item " + Err.depict(item))
                + " in mode " + modeName.getDisplayName() + " (match=\"" + other.getPattern() + "\" and match=\"" + chosen.getPattern() + "\")";
            if (failOnMultipleMatch)
            {
                throw new XPathException(message, "XTDE0540");
            }
            context.getErrorReporter()?.report(new XmlProcessingIncident(message + "; the last is used", "XTDE0540").asWarning());
        }

        public bool isDeclaredStreamable() => streamable;

        public void setStreamable(bool streamable)
        {
            this.streamable = streamable;
        }

        /// <summary>The accumulators named in use-accumulators, or null.</summary>
        public ISet<Accumulator> getAccumulators() => accumulators;

        public void setAccumulators(ISet<Accumulator> accumulators)
        {
            this.accumulators = accumulators;
        }

        /// <summary>The best rule matching the item, or null if none does.</summary>
        public abstract Rule getRule(Item item, XPathContext context);

        /// <summary>The best matching rule whose import precedence lies between min and max inclusive (for xsl:apply-imports), or null.</summary>
        public abstract Rule getRule(Item item, int min, int max, XPathContext context);

        /// <summary>The best matching rule that ranks after the current one (for xsl:next-match), or null.</summary>
        public abstract Rule getNextMatchRule(Item item, Rule currentRule, XPathContext context);

        /// <summary>Perform an action on every rule of the mode.</summary>
        public abstract void processRules(Action<Rule> action);

        /// <summary>
        /// Apply the rules of this mode to each item of the context's current iterator, writing
        /// the results (separated by copies of the separator, if any) to the output. The context is
        /// the new one the caller made for the apply-templates, with this mode current. Returns the
        /// tail call of the last template applied, still to be run.
        /// </summary>
        public TailCall applyTemplates(ParameterSet parameters, ParameterSet tunnelParameters, NodeInfo separator,
            Outputter output, XPathContextMajor context, Location locationId)
        {
            FocusIterator iterator = context.getCurrentIterator();
            bool first = true;
            Item item;
            while ((item = iterator.next()) != null)
            {
                if (separator != null && !first)
                {
                    output.append(separator, locationId, ReceiverOption.ALL_NAMESPACES);
                }
                first = false;
                Rule rule = getRule(item, context);
                if (rule == null)
                {
                    builtInRuleSet.process(item, parameters, tunnelParameters, output, context, locationId);
                }
                else
                {
                    TemplateRule template = (TemplateRule)rule.getAction();
                    template.initialize();
                    XPathContextMajor c2 = context.newContext();
                    c2.openStackFrame(template.getStackFrameMap());
                    c2.setLocalParameters(parameters);
                    c2.setTunnelParameters(tunnelParameters);
                    c2.setCurrentTemplateRule(rule);
                    TailCall tc = template.applyLeavingTail(output, c2);
                    if (tc != null && iterator is tree.iter.LookaheadIterator la && !la.hasNext())
                    {
                        return tc;
                    }
                    // the tail call runs before the focus moves on, as it may depend on it
                    Expression.dispatchTailCall(tc);
                }
            }
            return null;
        }

        /// <summary>Write the rules of the mode, for diagnostics.</summary>
        public virtual void explainTemplateRules(ExpressionPresenter @out)
        {
            processRules(r => r.export(@out));
        }

        /// <summary>Write the names of the accumulators the mode uses, space-separated, as the attribute useAcc.</summary>
        protected internal virtual void exportUseAccumulators(ExpressionPresenter presenter)
        {
            if (accumulators != null && accumulators.Count != 0)
            {
                List<string> names = new List<string>();
                foreach (Accumulator acc in accumulators)
                {
                    names.Add(acc.getAccumulatorName().getEQName());
                }
                presenter.emitAttribute("useAcc", string.Join(" ", names));
            }
        }

        public override void export(ExpressionPresenter presenter)
        {
            presenter.startElement("mode");
            if (!isUnnamedMode())
            {
                presenter.emitAttribute("name", modeName);
            }
            presenter.emitAttribute("onNo", builtInRuleSet.getName());
            if (streamable)
            {
                presenter.emitAttribute("flags", "s");
            }
            exportUseAccumulators(presenter);
            explainTemplateRules(presenter);
            presenter.endElement();
        }
    }
}
