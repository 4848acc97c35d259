namespace Saxon.Hej.expr.elab
{
    using Saxon.Ejava.lang;
    using Saxon.Hej.om;
    using Saxon.Hej.str;

    /// <summary>
    /// Turns an expression into evaluator delegates for each way of evaluating it (pull, push, single item,
    /// boolean, string, update). Subclasses supply at least one of pull, push or item; the rest default
    /// to being derived from those.
    /// </summary>
    public abstract class Elaborator
    {
        private Expression expression;

        public void setExpression(Expression expr)
        {
            expression = expr;
        }

        public Expression getExpression() => expression;

        public abstract PullEvaluator elaborateForPull();

        public abstract PushEvaluator elaborateForPush();

        public abstract ItemEvaluator elaborateForItem();

        public virtual BooleanEvaluator elaborateForBoolean()
        {
            PullEvaluator pull = elaborateForPull();
            return context => ExpressionTool.effectiveBooleanValue(pull(context));
        }

        /// <summary>The string value of a result of at most one item; an empty result gives "" or null as asked.</summary>
        public virtual UnicodeStringEvaluator elaborateForUnicodeString(bool zeroLengthWhenAbsent)
        {
            ItemEvaluator item = elaborateForItem();
            UnicodeString absent = zeroLengthWhenAbsent ? EmptyUnicodeString.getInstance() : null;
            return context =>
            {
                Item it = item(context);
                return it == null ? absent : it.getUnicodeStringValue();
            };
        }

        public virtual StringEvaluator elaborateForString(bool zeroLengthWhenAbsent)
        {
            UnicodeStringEvaluator str = elaborateForUnicodeString(zeroLengthWhenAbsent);
            return context => str(context)?.ToString();
        }

        /// <summary>An evaluator that reads the whole result at once into a grounded value.</summary>
        public virtual SequenceEvaluator eagerly() => new EagerSequenceEvaluator(elaborateForPull());

        /// <summary>
        /// A non-updating expression in an updating context contributes no updates: it is evaluated only
        /// for its errors. Updating expressions must supply their own evaluator (see UpdateElaborator).
        /// </summary>
        public virtual UpdateEvaluator elaborateForUpdate()
        {
            if (expression.isUpdatingExpression())
            {
                throw new UnsupportedOperationException("No update evaluator for " + expression.GetType().Name);
            }
            PullEvaluator pull = elaborateForPull();
            return (context, pul) =>
            {
                SequenceIterator iter = pull(context);
                while (iter.next() != null) { }
            };
        }

        private sealed class EagerSequenceEvaluator : SequenceEvaluator
        {
            private readonly PullEvaluator input;

            public EagerSequenceEvaluator(PullEvaluator input)
            {
                this.input = input;
            }

            public Sequence evaluate(XPathContext context) => SequenceTool.toGroundedValue(input(context));
        }
    }
}
