namespace Saxon.Hej.expr.instruct
{
    using System.Collections.Generic;
    using Saxon.Hej.@event;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.trans.rules;

    /// <summary>
    /// xsl:apply-imports: the context item is processed by the best rule of the current mode
    /// among those of the modules the current template rule's module imports.
    /// </summary>
    public class ApplyImports : Instruction, ITemplateCall
    {
        private WithParam[] actualParams = WithParam.EMPTY_ARRAY;
        private WithParam[] tunnelParams = WithParam.EMPTY_ARRAY;

        public override string getExpressionName() => "applyImports";

        public override void export(Saxon.Hej.trace.ExpressionPresenter @out)
        {
            @out.startElement(getExpressionName(), this);
            WithParam.exportParameters(actualParams, tunnelParams, @out);
            @out.endElement();
        }

        public override string getStreamerName() => "ApplyImports";

        public WithParam[] getActualParams() => actualParams;

        public WithParam[] getTunnelParams() => tunnelParams;

        public void setActualParams(WithParam[] parameters)
        {
            actualParams = parameters;
        }

        public void setTunnelParams(WithParam[] parameters)
        {
            tunnelParams = parameters;
        }

        public override IEnumerable<Operand> operands()
        {
            List<Operand> list = new List<Operand>();
            WithParam.gatherOperands(this, actualParams, list);
            WithParam.gatherOperands(this, tunnelParams, list);
            return list;
        }

        public override bool mayCreateNewNodes() => true;

        /// <summary>The rule to apply instead of the current one, or null for the built-in rules.</summary>
        protected virtual Rule findRule(Mode mode, Item item, Rule currentRule, XPathContext context) =>
            mode.getRule(item, currentRule.getMinImportPrecedence(), currentRule.getPrecedence() - 1, context);

        public override void process(Outputter output, XPathContext context)
        {
            Rule currentRule = context.getCurrentTemplateRule();
            // Apply-imports searches relative to the current template rule, so with none this is
            // dynamic error XTDE0560.
            if (currentRule == null)
            {
                throw new XPathException("There is no current template rule", "XTDE0560", getLocation());
            }
            Item item = context.getContextItem();
            // There must be a context item to match. Without one this is XTDE0565.
            if (item == null)
            {
                throw new XPathException("Cannot call " + getExpressionName() + " when the context item is absent", "XTDE0565", getLocation());
            }
            Mode mode = context.getCurrentMode().getActor();
            // The parameters are evaluated in the caller's context, before the new context is
            // created.
            ParameterSet parameters = assembleParams(context, actualParams);
            ParameterSet tunnel = assembleTunnelParams(context, tunnelParams);
            Rule rule = findRule(mode, item, currentRule, context);
            // A null rule means no rule of lower precedence matches, so the built-in rules of the
            // mode process the item.
            if (rule == null)
            {
                mode.getBuiltInRuleSet().process(item, parameters, tunnel, output, context, getLocation());
                return;
            }
            TemplateRule template = (TemplateRule)rule.getAction();
            // The template is initialized before its stack frame map is read.
            template.initialize();
            XPathContextMajor c2 = context.newContext();
            c2.openStackFrame(template.getStackFrameMap());
            c2.setLocalParameters(parameters);
            c2.setTunnelParameters(tunnel);
            // The rule found becomes the current rule, so a nested apply-imports or next-match
            // searches below it rather than below the caller's rule.
            c2.setCurrentTemplateRule(rule);
            template.apply(output, c2);
        }

        public override Expression copy(RebindingMap rebindings)
        {
            // This keeps the NextMatch subclass, so that copying a next-match does not turn it
            // into an apply-imports.
            ApplyImports a = this is NextMatch ? new NextMatch() : new ApplyImports();
            a.actualParams = WithParam.copy(a, actualParams, rebindings);
            a.tunnelParams = WithParam.copy(a, tunnelParams, rebindings);
            ExpressionTool.copyLocationInfo(this, a);
            return a;
        }
    }
}
