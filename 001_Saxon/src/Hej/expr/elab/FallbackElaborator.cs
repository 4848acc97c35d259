namespace Saxon.Hej.expr.elab
{
    using Saxon.Hej.expr.instruct;

    /// <summary>The default elaborator: each evaluator calls the expression's own iterate, process, evaluateItem, effectiveBooleanValue or evaluateAsString.</summary>
    public class FallbackElaborator : Elaborator
    {
        public override PullEvaluator elaborateForPull()
        {
            Expression expr = getExpression();
            // The expression is captured once here, and each evaluation calls its iterate method
            // again.
            return context => expr.iterate(context);
        }

        public override PushEvaluator elaborateForPush()
        {
            Expression expr = getExpression();
            return (output, context) =>
            {
                expr.process(output, context);
                // Returning null means no tail call is left to dispatch.
                return null;
            };
        }

        /// <summary>An updating expression adds its changes through its own evaluatePendingUpdates.</summary>
        public override UpdateEvaluator elaborateForUpdate()
        {
            Expression expr = getExpression();
            // An expression that does not update falls back to the base elaborator's behaviour.
            return expr.isUpdatingExpression() ? expr.evaluatePendingUpdates : base.elaborateForUpdate();
        }

        public override ItemEvaluator elaborateForItem()
        {
            Expression expr = getExpression();
            return context => expr.evaluateItem(context);
        }

        public override BooleanEvaluator elaborateForBoolean()
        {
            Expression expr = getExpression();
            return context => expr.effectiveBooleanValue(context);
        }

        public override UnicodeStringEvaluator elaborateForUnicodeString(bool zeroLengthWhenAbsent)
        {
            // evaluateAsString is used only when an absent value may be treated as zero-length.
            // The other case is left to the base elaborator.
            if (!zeroLengthWhenAbsent)
            {
                return base.elaborateForUnicodeString(false);
            }
            Expression expr = getExpression();
            return context => expr.evaluateAsString(context);
        }
    }
}
