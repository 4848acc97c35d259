namespace Saxon.Hej.expr.instruct
{
    using Saxon.Hej.type;

    /// <summary>
    /// The base of the instructions of a stylesheet (and of expressions evaluated the same way):
    /// expressions whose natural way of evaluation is to push their result to an outputter.
    /// </summary>
    public abstract class Instruction : Expression
    {
        public override bool isInstruction() => true;

        public override int getImplementationMethod() => PROCESS_METHOD;

        /// <summary>The name code of the XSLT instruction this is (as in StandardNames), or -1 if none.</summary>
        public virtual int getInstructionNameCode() => -1;

        /// <summary>True if evaluating the instruction may create new nodes.</summary>
        public virtual bool mayCreateNewNodes() => false;

        /// <summary>Not liftable if it may create new nodes either: they must be new at each evaluation.</summary>
        public override bool isLiftable(bool forStreaming) => !mayCreateNewNodes() && base.isLiftable(forStreaming);

        public override ItemType getItemType() => AnyItemType.INSTANCE;

        /// <summary>Push the result to the output: through the instruction's own elaborator, if it has one.</summary>
        public override void process(@event.Outputter output, XPathContext context)
        {
            elab.Elaborator e = getElaborator();
            if (e is elab.FallbackElaborator)
            {
                base.process(output, context);
                return;
            }
            e.setExpression(this);
            dispatchTailCall(e.elaborateForPush()(output, context));
        }

        /// <summary>Push the result to the output, returning any tail call still to be run; the default leaves none.</summary>
        public virtual TailCall processLeavingTail(@event.Outputter output, XPathContext context)
        {
            process(output, context);
            return null;
        }

        /// <summary>The values of the (non-tunnel) parameters of a call, evaluated in the caller's context.</summary>
        public static ParameterSet assembleParams(XPathContext context, WithParam[] actualParams)
        {
            if (actualParams == null || actualParams.Length == 0)
            {
                return null;
            }
            ParameterSet ps = new ParameterSet(actualParams.Length);
            foreach (WithParam w in actualParams)
            {
                ps.put(w.getVariableQName(), w.getSelectValue(context), w.isTypeChecked());
            }
            return ps;
        }

        /// <summary>The tunnel parameters for a call: those in force in the caller, with those of the call added or replacing them.</summary>
        public static ParameterSet assembleTunnelParams(XPathContext context, WithParam[] actualParams)
        {
            ParameterSet existing = context.getTunnelParameters();
            if (actualParams == null || actualParams.Length == 0)
            {
                return existing;
            }
            ParameterSet ps = existing == null ? new ParameterSet(actualParams.Length) : new ParameterSet(existing, actualParams.Length);
            foreach (WithParam w in actualParams)
            {
                ps.put(w.getVariableQName(), w.getSelectValue(context), false);
            }
            return ps;
        }

        /// <summary>Push the result of any expression, leaving a tail call if it is an instruction that makes one.</summary>
        public static TailCall processLeavingTail(Expression exp, @event.Outputter output, XPathContext context)
        {
            if (exp is Instruction inst)
            {
                return inst.processLeavingTail(output, context);
            }
            exp.process(output, context);
            return null;
        }

        protected internal override int computeCardinality() => StaticProperty.ALLOWS_ZERO_OR_MORE;

        protected internal override int computeSpecialProperties()
        {
            return mayCreateNewNodes() ? 0 : StaticProperty.NO_NODES_NEWLY_CREATED;
        }
    }
}
