namespace Saxon.Hej.expr.instruct
{
    using System.Collections.Generic;
    using Saxon.Hej.@event;
    using Saxon.Hej.trans;

    /// <summary>xsl:call-template: invoke a named template with the given parameters, keeping the focus of the caller.</summary>
    public class CallTemplate : Instruction, ITemplateCall, ComponentInvocation
    {
        private readonly NamedTemplate template;
        private readonly bool useTailRecursion;
        private WithParam[] actualParams = WithParam.EMPTY_ARRAY;
        private WithParam[] tunnelParams = WithParam.EMPTY_ARRAY;
        /// <summary>
        /// A value of -1 means no binding slot, and the statically bound template is called.
        /// </summary>
        private int bindingSlot = -1;

        public CallTemplate(NamedTemplate template, bool useTailRecursion)
        {
            this.template = template;
            this.useTailRecursion = useTailRecursion;
        }

        public override string getExpressionName() => "callTemplate";

        public override void export(Saxon.Hej.trace.ExpressionPresenter @out)
        {
            @out.startElement(getExpressionName(), this);
            @out.emitAttribute("name", template.getTemplateName());
            // "t" marks tail recursion. Otherwise the flags are empty.
            @out.emitAttribute("flags", useTailRecursion ? "t" : "");
            WithParam.exportParameters(actualParams, tunnelParams, @out);
            @out.endElement();
        }

        public override string getStreamerName() => "CallTemplate";

        public WithParam[] getActualParams() => actualParams;

        public WithParam[] getTunnelParams() => tunnelParams;

        public void setActualParameters(WithParam[] actualParams, WithParam[] tunnelParams)
        {
            this.actualParams = actualParams;
            this.tunnelParams = tunnelParams;
        }

        /// <summary>The component of the template called, as bound statically.</summary>
        public Component getTarget() => template.getDeclaringComponent();

        public Component getFixedTarget() => template.getDeclaringComponent();

        public int getBindingSlot() => bindingSlot;

        public void setBindingSlot(int slot)
        {
            bindingSlot = slot;
        }

        public SymbolicName getSymbolicName() => template.getSymbolicName();

        public override IEnumerable<Operand> operands()
        {
            List<Operand> list = new List<Operand>();
            WithParam.gatherOperands(this, actualParams, list);
            WithParam.gatherOperands(this, tunnelParams, list);
            return list;
        }

        public override bool mayCreateNewNodes() => true;

        /// <summary>
        /// The result item type is taken from the declared type of the template.
        /// </summary>
        public override type.ItemType getItemType() => template.getRequiredType().getPrimaryType();

        public override void process(Outputter output, XPathContext context)
        {
            dispatchTailCall(processLeavingTail(output, context));
        }

        public override TailCall processLeavingTail(Outputter output, XPathContext context)
        {
            // A non-negative binding slot gives the template bound at run time. Otherwise the
            // static template is used.
            NamedTemplate target = bindingSlot >= 0 ? (NamedTemplate)context.getTargetComponent(bindingSlot).getActor() : template;
            // The parameters are evaluated now, in the caller's context, so their values are fixed
            // before any deferred call runs.
            ParameterSet parameters = assembleParams(context, actualParams);
            ParameterSet tunnel = assembleTunnelParams(context, tunnelParams);
            if (useTailRecursion)
            {
                // The package keeps the caller's context unchanged, because call-template does not
                // change the focus.
                return new CallTemplatePackage(target, parameters, tunnel, output, context);
            }
            // Any tail call left by the template is run here, so returning null means nothing
            // remains pending.
            dispatchTailCall(target.expand(output, context, parameters, tunnel));
            return null;
        }

        public override Expression copy(RebindingMap rebindings)
        {
            // The copy calls the same template object. Only the parameters are copied with
            // rebindings.
            CallTemplate c = new CallTemplate(template, useTailRecursion);
            c.actualParams = WithParam.copy(c, actualParams, rebindings);
            c.tunnelParams = WithParam.copy(c, tunnelParams, rebindings);
            c.bindingSlot = bindingSlot;
            ExpressionTool.copyLocationInfo(this, c);
            return c;
        }

        /// <summary>A call-template in tail position, deferred so that the stack does not grow with recursion.</summary>
        private sealed class CallTemplatePackage : TailCall
        {
            private readonly NamedTemplate target;
            private readonly ParameterSet parameters;
            private readonly ParameterSet tunnel;
            private readonly Outputter output;
            private readonly XPathContext context;

            internal CallTemplatePackage(NamedTemplate target, ParameterSet parameters, ParameterSet tunnel, Outputter output, XPathContext context)
            {
                this.target = target;
                this.parameters = parameters;
                this.tunnel = tunnel;
                this.output = output;
                this.context = context;
            }

            public TailCall processLeavingTail() => target.expand(output, context, parameters, tunnel);
        }
    }
}
