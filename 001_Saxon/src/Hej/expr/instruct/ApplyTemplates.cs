namespace Saxon.Hej.expr.instruct
{
    using System.Collections.Generic;
    using Saxon.Hej.@event;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;

    /// <summary>
    /// xsl:apply-templates: the items selected are processed in turn by the best template rule of
    /// the target mode (a named mode, or the current mode), with the given parameters.
    /// </summary>
    public class ApplyTemplates : Instruction, ITemplateCall, ComponentInvocation
    {
        private readonly Operand selectOp;
        private readonly bool useCurrentMode;
        private readonly bool useTailRecursion;
        private readonly Component.M mode;
        private WithParam[] actualParams = WithParam.EMPTY_ARRAY;
        private WithParam[] tunnelParams = WithParam.EMPTY_ARRAY;
        /// <summary>
        /// A value of -1 means no binding slot, and the statically named mode is used.
        /// </summary>
        private int bindingSlot = -1;

        /// <summary>Apply templates to the items selected, in the given mode, or in the current mode if useCurrentMode.</summary>
        public ApplyTemplates(Expression select, bool useCurrentMode, bool useTailRecursion, Component.M mode)
        {
            selectOp = new Operand(this, select, new OperandRole(0, OperandUsage.ABSORPTION));
            this.useCurrentMode = useCurrentMode;
            this.useTailRecursion = useTailRecursion;
            this.mode = mode;
        }

        public override string getExpressionName() => "applyTemplates";

        public override void export(Saxon.Hej.trace.ExpressionPresenter @out)
        {
            @out.startElement(getExpressionName(), this);
            // Neither the current mode nor the unnamed mode is exported as a mode attribute.
            if (!useCurrentMode && !mode.getActor().isUnnamedMode())
            {
                @out.emitAttribute("mode", mode.getActor().getModeName());
            }
            // "c" marks use of the current mode and "t" marks tail recursion. For example, both
            // together give "ct".
            @out.emitAttribute("flags", (useCurrentMode ? "c" : "") + (useTailRecursion ? "t" : ""));
            getSelectExpression().export(@out);
            WithParam.exportParameters(actualParams, tunnelParams, @out);
            @out.endElement();
        }

        public override string getStreamerName() => "ApplyTemplates";

        public Expression getSelectExpression() => selectOp.getChildExpression();

        /// <summary>The mode named in the instruction (null if it uses the current mode).</summary>
        public Mode getMode() => mode?.getActor();

        public bool usesCurrentMode() => useCurrentMode;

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

        /// <summary>
        /// When the current mode is used, the target is only known at run time, so there is no
        /// fixed target.
        /// </summary>
        public Component getFixedTarget() => useCurrentMode ? null : mode;

        public int getBindingSlot() => bindingSlot;

        public void setBindingSlot(int slot)
        {
            bindingSlot = slot;
        }

        /// <summary>
        /// Null when the current mode is used, since no mode name is fixed.
        /// </summary>
        public trans.SymbolicName getSymbolicName() => useCurrentMode ? null : mode.getActor().getSymbolicName();

        /// <summary>The mode whose rules are applied: the current mode, the one bound in the binding slot, or the one named.</summary>
        public Component.M getTargetMode(XPathContext context)
        {
            if (useCurrentMode)
            {
                return context.getCurrentMode();
            }
            // A non-negative binding slot takes precedence over the static mode, giving the
            // component bound at run time.
            return bindingSlot >= 0 ? (Component.M)context.getTargetComponent(bindingSlot) : mode;
        }

        public override IEnumerable<Operand> operands()
        {
            List<Operand> list = new List<Operand> { selectOp };
            WithParam.gatherOperands(this, actualParams, list);
            WithParam.gatherOperands(this, tunnelParams, list);
            return list;
        }

        public override bool mayCreateNewNodes() => true;

        public override void process(Outputter output, XPathContext context)
        {
            dispatchTailCall(processLeavingTail(output, context));
        }

        public override TailCall processLeavingTail(Outputter output, XPathContext context)
        {
            Component.M target = getTargetMode(context);
            // Reached when the instruction uses the current mode and the context has none.
            if (target == null)
            {
                throw new XPathException("There is no current mode", "XTDE0560", getLocation());
            }
            // The parameters are evaluated before the focus moves to the selected items, so they
            // see the caller's context item.
            ParameterSet parameters = assembleParams(context, actualParams);
            ParameterSet tunnel = assembleTunnelParams(context, tunnelParams);
            XPathContextMajor c2 = context.newContext();
            // The new context iterates the selected items as its focus.
            c2.trackFocus(getSelectExpression().iterate(context));
            c2.setCurrentMode(target);
            c2.setCurrentComponent(target);
            // The current group is cleared for the templates that are applied.
            c2.setCurrentGroupIterator(null);
            // In tail position the work is returned as a package for the caller's dispatch loop,
            // so the stack does not grow with each recursion.
            if (useTailRecursion)
            {
                return new ApplyTemplatesPackage(target.getActor(), parameters, tunnel, output, c2, getLocation());
            }
            // Any tail call left by the mode is run here, so returning null means nothing remains
            // pending.
            dispatchTailCall(target.getActor().applyTemplates(parameters, tunnel, null, output, c2, getLocation()));
            return null;
        }

        public override Expression copy(RebindingMap rebindings)
        {
            ApplyTemplates a = new ApplyTemplates(getSelectExpression().copy(rebindings), useCurrentMode, useTailRecursion, mode);
            a.actualParams = WithParam.copy(a, actualParams, rebindings);
            a.tunnelParams = WithParam.copy(a, tunnelParams, rebindings);
            // The binding slot is copied so that the copy resolves to the same component.
            a.bindingSlot = bindingSlot;
            ExpressionTool.copyLocationInfo(this, a);
            return a;
        }

        /// <summary>An apply-templates in tail position, deferred so that the stack does not grow with recursion.</summary>
        private sealed class ApplyTemplatesPackage : TailCall
        {
            private readonly Mode mode;
            private readonly ParameterSet parameters;
            private readonly ParameterSet tunnel;
            private readonly Outputter output;
            private readonly XPathContextMajor context;
            private readonly s9api.Location location;

            internal ApplyTemplatesPackage(Mode mode, ParameterSet parameters, ParameterSet tunnel, Outputter output,
                XPathContextMajor context, s9api.Location location)
            {
                this.mode = mode;
                this.parameters = parameters;
                this.tunnel = tunnel;
                this.output = output;
                this.context = context;
                this.location = location;
            }

            public TailCall processLeavingTail() => mode.applyTemplates(parameters, tunnel, null, output, context, location);
        }
    }
}
