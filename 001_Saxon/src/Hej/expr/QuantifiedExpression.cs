namespace Saxon.Hej.expr
{
    using Saxon.Hej.om;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// some/every $x in SEQ satisfies TEST: true if the effective boolean value of TEST is true
    /// for some (or for every) item of SEQ bound to the variable. Stops at the first item that decides.
    /// </summary>
    public class QuantifiedExpression : Assignation
    {
        /// <summary>The two quantifiers, as values of getOperator().</summary>
        public static class Qualifier
        {
            public const int SOME = 0;
            public const int EVERY = 1;
        }

        private int operation;

        public QuantifiedExpression() : base(REPEATED_ACTION)
        {
        }

        /// <summary>Set the quantifier: Qualifier.SOME or Qualifier.EVERY.</summary>
        public void setOperator(int op)
        {
            operation = op;
        }

        public int getOperator() => operation;

        public override string getExpressionName() => operation == Qualifier.SOME ? "some" : "every";

        /// <summary>The type of the variable: one item of the declared item type.</summary>
        public override SequenceType getRequiredType() => SequenceType.one(base.getRequiredType().getPrimaryType());

        public override ItemType getItemType() => BuiltInAtomicType.BOOLEAN;

        /// <summary>Optimized for streaming, a test independent of the focus lets the optimizer filter the sequence with the variable as context item.</summary>
        public override Expression optimize(parser.ExpressionVisitor visitor, parser.ContextItemStaticInfo contextInfo) =>
            optimizeWithStreamingRewrite(visitor, contextInfo, opt => opt.optimizeQuantifiedExpressionForStreaming(this));

        protected internal override int computeCardinality() => StaticProperty.EXACTLY_ONE;

        protected internal override int computeSpecialProperties() => StaticProperty.NO_NODES_NEWLY_CREATED;

        public override int getImplementationMethod() => EVALUATE_METHOD;

        public override Item evaluateItem(XPathContext context) => BooleanValue.get(effectiveBooleanValue(context));

        public override bool effectiveBooleanValue(XPathContext context)
        {
            bool some = operation == Qualifier.SOME;
            int slot = getLocalSlotNumber();
            Expression test = getAction();
            SequenceIterator iter = getSequence().iterate(context);
            Item item;
            while ((item = iter.next()) != null)
            {
                context.setLocalVariable(slot, item);
                if (test.effectiveBooleanValue(context) == some)
                {
                    iter.close();
                    return some;
                }
            }
            return !some;
        }

        public override Expression copy(RebindingMap rebindings)
        {
            QuantifiedExpression copy = new QuantifiedExpression();
            copy.operation = operation;
            copyTo(copy, rebindings);
            return copy;
        }

        public override string toShortString() => getExpressionName() + " $" + getVariableQName().getDisplayName() + " satisfies ...";
    }
}
