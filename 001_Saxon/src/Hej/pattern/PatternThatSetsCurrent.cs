namespace Saxon.Hej.pattern
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.type;

    /// <summary>
    /// A pattern whose predicates call current(): before the wrapped pattern is tried, the item being
    /// matched is bound to a local variable that the current() references within the pattern read.
    /// </summary>
    public class PatternThatSetsCurrent : Pattern
    {
        /// <summary>
        /// The wrapped pattern is the only operand, so operands() and copy() must stay in step with
        /// the binding held here.
        /// </summary>
        private readonly Operand wrappedPatternOp;
        private readonly LocalVariableBinding binding;

        public PatternThatSetsCurrent(Pattern wrappedPattern, LocalVariableBinding binding)
        {
            wrappedPatternOp = new Operand(this, wrappedPattern, OperandRole.SAME_FOCUS_ACTION);
            this.binding = binding;
        }

        public Pattern getWrappedPattern() => (Pattern)wrappedPatternOp.getChildExpression();

        /// <summary>The variable holding the item being matched, the value of current() within the pattern.</summary>
        public LocalVariableBinding getCurrentBinding() => binding;

        public override IEnumerable<Operand> operands() => new List<Operand> { wrappedPatternOp };

        public override bool matches(Item item, XPathContext context)
        {
            // The slot is filled before the wrapped pattern runs, because the current() references
            // in its predicates read this slot. The previous value in the slot is not restored
            // afterwards.
            context.setLocalVariable(binding.getLocalSlotNumber(), item);
            return getWrappedPattern().matches(item, context);
        }

        public override bool matchesBeneathAnchor(NodeInfo node, NodeInfo anchor, XPathContext context)
        {
            context.setLocalVariable(binding.getLocalSlotNumber(), node);
            return getWrappedPattern().matchesBeneathAnchor(node, anchor, context);
        }

        /// <summary>
        /// Type, fingerprint, priority and motionlessness all come from the wrapped pattern;
        /// binding current() does not change which items can match.
        /// </summary>
        public override UType getUType() => getWrappedPattern().getUType();

        public override ItemType getItemType() => getWrappedPattern().getItemType();

        public override int getFingerprint() => getWrappedPattern().getFingerprint();

        public override double getDefaultPriority() => getWrappedPattern().getDefaultPriority();

        public override bool isMotionless() => getWrappedPattern().isMotionless();

        public override Expression copy(RebindingMap rebindings)
        {
            // The copy gets a new binding on the same slot number, and the references in the
            // copied pattern are rebound to it, so the copy does not share the original binding
            // object.
            LocalVariableBinding b = new LocalVariableBinding(binding.getVariableQName(), binding.getRequiredType());
            b.setSlotNumber(binding.getLocalSlotNumber());
            Pattern inner = (Pattern)getWrappedPattern().copy(rebindings);
            ExpressionTool.rebindVariableReferences(inner, binding, b);
            PatternThatSetsCurrent n = new PatternThatSetsCurrent(inner, b);
            n.setOriginalText(getOriginalText());
            ExpressionTool.copyLocationInfo(this, n);
            return n;
        }

        public override string toShortString() => getWrappedPattern().toShortString();
    }
}
