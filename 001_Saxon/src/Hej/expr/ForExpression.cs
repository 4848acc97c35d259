namespace Saxon.Hej.expr
{
    using Saxon.Hej.@event;
    using Saxon.Hej.om;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// for $x in SEQ return ACTION: binds each item of SEQ in turn to the variable's slot and
    /// concatenates the results of ACTION.
    /// </summary>
    public class ForExpression : Assignation
    {
        public ForExpression() : base(REPEATED_ACTION)
        {
        }

        public override string getExpressionName() => "for";

        protected override bool mayBeUpdating(Operand operand) => operand == getActionOp();

        public override string getStreamerName() => "ForExpression";

        /// <summary>The type of the variable: one item of the declared item type.</summary>
        public override SequenceType getRequiredType() => SequenceType.one(base.getRequiredType().getPrimaryType());

        public override ItemType getItemType() => getAction().getItemType();

        /// <summary>Optimized for streaming, an action independent of the focus lets the optimizer map the sequence with the variable as context item.</summary>
        public override Expression optimize(parser.ExpressionVisitor visitor, parser.ContextItemStaticInfo contextInfo) =>
            optimizeWithStreamingRewrite(visitor, contextInfo, opt => opt.optimizeForExpressionForStreaming(this));

        protected internal override int computeCardinality()
        {
            return Cardinality.multiply(getSequence().getCardinality(), getAction().getCardinality());
        }

        public override int getImplementationMethod() => ITERATE_METHOD | PROCESS_METHOD;

        public override SequenceIterator iterate(XPathContext context)
        {
            return new MappingIterator(getSequence().iterate(context), new MappingAction(context, getLocalSlotNumber(), getAction()));
        }

        public override void process(Outputter output, XPathContext context)
        {
            int slot = getLocalSlotNumber();
            Expression action = getAction();
            SequenceIterator iter = getSequence().iterate(context);
            Item item;
            while ((item = iter.next()) != null)
            {
                context.setLocalVariable(slot, item);
                action.process(output, context);
            }
        }

        public override void evaluatePendingUpdates(XPathContext context, PendingUpdateList pul)
        {
            SequenceIterator iter = getSequence().iterate(context);
            for (Item item; (item = iter.next()) != null;)
            {
                context.setLocalVariable(getLocalSlotNumber(), item);
                collectUpdates(getAction(), context, pul);
            }
        }

        public override Expression copy(RebindingMap rebindings)
        {
            ForExpression copy = new ForExpression();
            copyTo(copy, rebindings);
            return copy;
        }

        /// <summary>Binds an item to the variable and returns the action's result for it.</summary>
        private sealed class MappingAction : MappingFunction
        {
            private readonly XPathContext context;
            private readonly int slot;
            private readonly Expression action;

            internal MappingAction(XPathContext context, int slot, Expression action)
            {
                this.context = context;
                this.slot = slot;
                this.action = action;
            }

            public SequenceIterator map(Item item)
            {
                context.setLocalVariable(slot, item);
                return action.iterate(context);
            }
        }
    }
}
